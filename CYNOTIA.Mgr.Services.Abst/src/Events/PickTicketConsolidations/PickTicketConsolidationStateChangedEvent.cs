/*
 * Mediator notification naming the consolidations whose state changed, with a single consolidation
 * type that covers every listed id.
 */
using Mediator;

using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.Events.PickTicketConsolidations;

public sealed record PickTicketConsolidationStateChangedEvent(
    IReadOnlyCollection<Guid> ConsolidationIds,
    PickTicketConsolidationType Type) : INotification
{
    /// <summary>
    /// Single-id shortcut that builds a one-element list.
    /// </summary>
    public PickTicketConsolidationStateChangedEvent(Guid consolidationId, PickTicketConsolidationType type)
        : this([consolidationId], type)
    {
    }
}
