/*
 * Mediator notification carrying the identifier of a work order whose picking completed.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.WorkOrders;

public sealed record WorkOrderPickedCompleteEvent(Guid OrderId) : INotification;
