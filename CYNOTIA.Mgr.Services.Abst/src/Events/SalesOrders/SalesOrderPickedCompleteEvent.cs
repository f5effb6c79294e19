/*
 * Mediator notification carrying the identifier of a sales order whose picking completed.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;

public sealed record SalesOrderPickedCompleteEvent(Guid OrderId) : INotification;
