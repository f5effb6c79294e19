/*
 * Mediator notification record exposing its single Guid as the FulfillmentId property.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;

public sealed record OrderFulfillmentCompletedEvent(
    Guid FulfillmentId)
        : INotification;
