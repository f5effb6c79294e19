using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.WorkOrders;

/// <summary>
/// An event which indicates the assembly of a work order has been completed.
/// </summary>
/// <param name="OrderId">The ID of the work order.</param>
public sealed record WorkOrderAssemblyCompleteEvent(Guid OrderId) : INotification;
