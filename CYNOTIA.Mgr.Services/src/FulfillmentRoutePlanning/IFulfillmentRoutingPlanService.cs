using ErrorOr;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutePlanning;

/// <summary>
/// Builds routing plans per fulfillable order and can top up with a pick ticket for the quantity
/// still left.
/// </summary>
public interface IFulfillmentRoutingPlanService
{
    /// <summary>
    /// Creates a fulfillment routing plan for the specified fulfillable order.
    /// Returns success if created or skipped, or an error with details of issues encountered.
    /// </summary>
    Task<ErrorOr<Guid>> CreatePlanAsync(Guid fulfillableOrderId, string createdBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ensures a pick ticket exists for the remaining quantity on a fulfillable order.
    /// Returns none when there is no remaining quantity or an eligible line cannot source inventory.
    /// </summary>
    Task<ErrorOr<Guid?>> CreateRemainingQuantityPickTicketAsync(Guid fulfillableOrderId, string createdBy, CancellationToken cancellationToken = default);
}
