/*
 * Single-line Mediator notification record whose one positional parameter is a fulfillment Guid.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;

public sealed record OrderFulfillmentCreateEvent(Guid orderFulfillmentId) : INotification;
