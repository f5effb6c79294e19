/*
 * Consolidation states; Draft is 0, so unset values read as Draft.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PickTicketConsolidationStatus
{
    Draft,
    Available,
    InProgress,
    Completed,
    Cancelled,
    OnHold
}
