using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PickTicketLines.Models;

namespace CYNOTIA.Mgr.Services.PickTicketLines;

/// <summary>
/// Exposes the allocated / open capacity state of an order line. Open quantity is derived as
/// quantity ordered minus picked, closed, and allocated units.
/// </summary>
public interface IOrderLineCapacityService
{
    /// <summary>
    /// Gets the capacity state for a single order line by id.
    /// </summary>
    Task<ErrorOr<OrderLineCapacity>> GetAsync(
        Guid orderLineId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the capacity state for an already-loaded <see cref="ItemOrderLine"/>. Use this from callers
    /// that have the entity materialized; aggregate is computed from a single SQL query against the
    /// pick ticket line table. Open quantity is returned as the unreserved remainder of the order line.
    /// </summary>
    Task<ErrorOr<OrderLineCapacity>> GetAsync(
        ItemOrderLine orderLine,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Batch overload: returns capacity for each requested order line id. Missing ids in the result
    /// indicate the line was not found.
    /// </summary>
    Task<ErrorOr<Dictionary<Guid, OrderLineCapacity>>> GetManyAsync(
        IEnumerable<Guid> orderLineIds,
        CancellationToken cancellationToken = default);
}
