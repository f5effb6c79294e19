/*
 * Run states with the same names and values as PickTicketConsolidationStatus.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ProductionRunStatus
{
    Draft,
    Available,
    InProgress,
    Completed,
    Cancelled,
    OnHold
}
