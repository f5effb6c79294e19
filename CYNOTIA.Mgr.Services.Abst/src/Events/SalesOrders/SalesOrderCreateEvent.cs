/*
 * Mediator notification carrying only the identifier of a created sales order.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;

public sealed record SalesOrderCreateEvent(Guid OrderId) : INotification;
