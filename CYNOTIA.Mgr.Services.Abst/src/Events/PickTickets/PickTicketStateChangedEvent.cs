/*
 * Mediator notification that groups pick ticket state changes, where each change carries optional
 * ticket, order and batch ids.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
public readonly record struct PickTicketStateChange(
    Guid? PickTicketId,
    Guid? OrderId,
    Guid? BatchId);

public sealed record PickTicketStateChangedEvent(
    IReadOnlyCollection<PickTicketStateChange> Changes) : INotification
{
    /// <summary>
    /// Wraps the three ids as one change in a one-element collection.
    /// </summary>
    public PickTicketStateChangedEvent(Guid? pickTicketId, Guid? orderId, Guid? batchId)
        : this([new PickTicketStateChange(pickTicketId, orderId, batchId)])
    {
    }
}
