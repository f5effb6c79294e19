/*
 * PO kinds: PurchaseOrder 0, which is the default, Return 1 and Transfer 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PoHeaderType
{
    PurchaseOrder,
    Return,
    Transfer
}
