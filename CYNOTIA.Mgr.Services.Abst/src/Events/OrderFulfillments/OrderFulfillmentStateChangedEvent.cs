/*
 * Mediator notification carrying a collection of fulfillment and order id pairs.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;

/// <summary>
/// Both ids are nullable, so a pair may carry just one id.
/// </summary>
public readonly record struct OrderFulfillmentStateChange(
    Guid? FulfillmentId,
    Guid? OrderId);

public sealed record OrderFulfillmentStateChangedEvent(
    IReadOnlyCollection<OrderFulfillmentStateChange> Changes)
        : INotification
{
    /// <summary>
    /// Wraps a single pair in a one-element Changes collection.
    /// </summary>
    public OrderFulfillmentStateChangedEvent(Guid? fulfillmentId, Guid? orderId)
        : this([new(fulfillmentId, orderId)])
    {
    }
}
