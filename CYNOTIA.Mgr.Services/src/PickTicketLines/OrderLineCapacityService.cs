/*
 * Looks up an order line and builds its OrderLineCapacity. The id overload reads the line
 * untracked and hands it to the entity overload, which either returns the line quantity with an
 * empty per-item map or asks the bundle expansion service for components and scales each one to
 * the line quantity. GetManyAsync loads all requested lines in one query, runs each through the
 * same entity overload one after another, and stops at the first error.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.PickTicketLines.Models;

namespace CYNOTIA.Mgr.Services.PickTicketLines;

/// <summary>
/// Capacity of order lines for pick tickets. A bundle line is exploded into its leaf components
/// (the lines the bundle expansion creates), each with the quantity the expansion gives for the
/// line quantity; every other line has the line quantity as its capacity.
/// </summary>
public class OrderLineCapacityService : IOrderLineCapacityService
{
    private readonly ManagerContext _db;
    private readonly IBundleExpansionService _bundleExpansionService;

    public OrderLineCapacityService(ManagerContext db, IBundleExpansionService bundleExpansionService)
    {
        _db = db;
        _bundleExpansionService = bundleExpansionService;
    }

    public async Task<ErrorOr<OrderLineCapacity>> GetAsync(Guid orderLineId, CancellationToken cancellationToken = default)
    {
        var orderLine = await _db.ItemOrderLines
            .AsNoTracking()
            .FirstOrDefaultAsync(ol => ol.Id == orderLineId, cancellationToken)
            .ConfigureAwait(false);

        // An unknown id is NotFound here, whereas GetManyAsync leaves unknown ids out of its
        // result without an error.
        if (orderLine is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order line.");
        }

        return await GetAsync(orderLine, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ErrorOr<OrderLineCapacity>> GetAsync(ItemOrderLine orderLine, CancellationToken cancellationToken = default)
    {
        // Any fulfillment type other than Bundle takes this path, so no call is made to the bundle
        // expansion service for it.
        if (orderLine.FulfillmentTypeSnapshot != FulfillmentType.Bundle)
        {
            return new OrderLineCapacity
            {
                OrderLineId = orderLine.Id,
                LineQuantity = orderLine.Quantity,
                IsExploded = false,
                QuantityByItem = new Dictionary<int, int>()
            };
        }

        var components = await _bundleExpansionService.ResolveComponentsAsync(orderLine, cancellationToken).ConfigureAwait(false);
        // A failure to resolve components passes its errors straight through, so the caller never
        // gets a partial capacity.
        if (components.IsError)
        {
            return components.Errors;
        }

        // ToDictionary throws ArgumentException if two components share a LeafItemMasterId, so
        // each leaf item must come back from the expansion once.
        return new OrderLineCapacity
        {
            OrderLineId = orderLine.Id,
            LineQuantity = orderLine.Quantity,
            IsExploded = true,
            QuantityByItem = components.Value.ToDictionary(
                c => c.LeafItemMasterId,
                c => BomComponentQuantity.ForLineQuantity(c.QuantityPerBundleUnit, orderLine.Quantity))
        };
    }

    public async Task<ErrorOr<Dictionary<Guid, OrderLineCapacity>>> GetManyAsync(IEnumerable<Guid> orderLineIds, CancellationToken cancellationToken = default)
    {
        // Duplicate ids are dropped before the query. Ids that match no order line are left out of
        // the result, so callers must check for them, as ValidateCapacityAsync does.
        var ids = orderLineIds.Distinct().ToList();
        var orderLines = await _db.ItemOrderLines
            .AsNoTracking()
            .Where(ol => ids.Contains(ol.Id))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        var result = new Dictionary<Guid, OrderLineCapacity>();
        // Lines are resolved one at a time on the same context, and the first failing line
        // discards every result gathered before it.
        foreach (var orderLine in orderLines)
        {
            var capacity = await GetAsync(orderLine, cancellationToken).ConfigureAwait(false);
            if (capacity.IsError)
            {
                return capacity.Errors;
            }

            result[orderLine.Id] = capacity.Value;
        }

        return result;
    }
}
