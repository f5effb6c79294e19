using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.PickTicketConsolidations.Core;

/// <summary>
/// Which consolidation statuses follow from the lines' progress. OnHold and Cancelled are set by an
/// operator and stay until an operator changes them.
/// </summary>
public static class ConsolidationStatuses
{
    public static bool IsActive(PickTicketConsolidationStatus status) =>
        status is PickTicketConsolidationStatus.Draft
            or PickTicketConsolidationStatus.Available
            or PickTicketConsolidationStatus.InProgress
            or PickTicketConsolidationStatus.Completed;
}
