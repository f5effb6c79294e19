using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.WorkOrders;

/// <summary>
/// An event which indicates a work order has been created.
/// </summary>
/// <param name="OrderId">The ID of the created work order.</param>
public sealed record WorkOrderCreatedEvent(Guid OrderId) : INotification;
