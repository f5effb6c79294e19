/*
 * Mediator notification that batches production run state changes, each pairing an optional run id
 * with an optional order id.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.ProductionRuns;

public readonly record struct ProductionRunStateChange(Guid? ProductionRunId, Guid? OrderId);

public sealed record ProductionRunStateChangedEvent(
    IReadOnlyCollection<ProductionRunStateChange> Changes) : INotification
{
    /// <summary>
    /// Wraps one change in a single-element Changes collection.
    /// </summary>
    public ProductionRunStateChangedEvent(Guid? productionRunId, Guid? orderId)
        : this([new ProductionRunStateChange(productionRunId, orderId)])
    {
    }
}
