/*
 * Receipt approval states; None is 0, so unset values read as None.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PoReceiptApprovalStatus
{
    None,
    Approved,
    Rejected
}
