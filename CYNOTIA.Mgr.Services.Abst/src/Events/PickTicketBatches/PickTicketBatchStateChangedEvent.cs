/*
 * Mediator notification naming the batches whose state changed.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.PickTicketBatches;

public sealed record PickTicketBatchStateChangedEvent(
    IReadOnlyCollection<Guid> BatchIds) : INotification
{
    /// <summary>
    /// Wraps one id in a one-element collection.
    /// </summary>
    public PickTicketBatchStateChangedEvent(Guid batchId)
        : this([batchId])
    {
    }
}
