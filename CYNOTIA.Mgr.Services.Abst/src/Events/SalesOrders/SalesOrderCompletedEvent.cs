/*
 * Mediator notification carrying only the identifier of a completed sales order.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;

public sealed record SalesOrderCompletedEvent(Guid OrderId) : INotification;
