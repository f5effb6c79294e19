/*
 * PO line states; InProgress comes last at 4, after Complete.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PoDetailStatus
{
    Available,
    Partial,
    Received,
    Complete,
    InProgress
}
