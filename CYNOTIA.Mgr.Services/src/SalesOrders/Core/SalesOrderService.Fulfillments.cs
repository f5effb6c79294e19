/*
 * Commands that act on a sales order's fulfillments as a whole: hold, release, reset packs and
 * delete. Each entry point first checks that the order or fulfillment exists and then changes the
 * tracked fulfillments. The hold, release and reset paths finish in SaveFulfillmentsAsync, which
 * saves and publishes one OrderFulfillmentStateChangedEvent for the changed fulfillments. Deletion
 * saves on its own and then recalculates the order. A consolidation line with PackActive set
 * blocks a reset or a delete with a Conflict, and ResetPacksCoreAsync is also called by the pick
 * reset when packs are to be reset too.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.Orders;

namespace CYNOTIA.Mgr.Services.SalesOrders.Core;

/// <summary>
/// The order-wide fulfillment commands: hold, release, reset packs and delete.
/// </summary>
public partial class SalesOrderService
{
    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ResetOrderFulfillmentPacksAsync(Guid orderId, string? updatedBy)
    {
        if (!await _db.SalesOrders.AnyAsync(o => o.Id == orderId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // An order without fulfillments gives an empty list. The reset then deletes nothing,
        // saves, publishes no event and succeeds.
        var fulfillmentIds = await _db.OrderFulfillments
            .Where(f => f.OrderId == orderId)
            .Select(f => f.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        return await ResetPacksCoreAsync(fulfillmentIds, updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ResetSingleOrderFulfillmentPacksAsync(Guid fulfillmentId, string? updatedBy)
    {
        // The fulfillment must belong to a sales order; a fulfillment of any other order type is
        // reported as not found.
        if (!await _db.OrderFulfillments.AnyAsync(f => f.Id == fulfillmentId && f.Order is SalesOrder).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find fulfillment.");
        }

        return await ResetPacksCoreAsync([fulfillmentId], updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> HoldOrderFulfillmentsAsync(Guid orderId, string? updatedBy)
    {
        var fulfillments = await LoadFulfillmentsAsync(orderId).ConfigureAwait(false);
        if (fulfillments.IsError)
        {
            return fulfillments.Errors;
        }

        // Fulfillments already held or complete are skipped and get no history entry. When none
        // qualifies, the save still runs but no event is published.
        var held = fulfillments.Value
            .Where(f => f.Status is not (OrderFulfillmentStatus.OnHold or OrderFulfillmentStatus.Complete))
            .ToList();

        foreach (var fulfillment in held)
        {
            fulfillment.Status = OrderFulfillmentStatus.OnHold;
            TouchFulfillment(fulfillment, updatedBy);
            AddHistoryLog(fulfillment.OrderFulfillmentNumber, HistoryLogRecordType.OrderFulfillmentHold, updatedBy, null);
        }

        return await SaveFulfillmentsAsync(held).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> ReleaseOrderFulfillmentsAsync(Guid orderId, string? updatedBy)
    {
        var fulfillments = await LoadFulfillmentsAsync(orderId).ConfigureAwait(false);
        if (fulfillments.IsError)
        {
            return fulfillments.Errors;
        }

        // Only held fulfillments are released, and each goes to Available whatever status it had
        // before the hold.
        var released = fulfillments.Value.Where(f => f.Status == OrderFulfillmentStatus.OnHold).ToList();
        foreach (var fulfillment in released)
        {
            fulfillment.Status = OrderFulfillmentStatus.Available;
            TouchFulfillment(fulfillment, updatedBy);
            AddHistoryLog(fulfillment.OrderFulfillmentNumber, HistoryLogRecordType.OrderFulfillmentRelease, updatedBy, null);
        }

        return await SaveFulfillmentsAsync(released).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> DeleteFulfillmentAsync(string orderNumber, int fulfillmentNumber, string client)
    {
        var orderId = await GetOrderIdAsync<SalesOrder>(orderNumber, client).ConfigureAwait(false);
        if (orderId.IsError)
        {
            return orderId.Errors;
        }

        // Projecting to a nullable Guid lets a missing fulfillment come back as null, so the check
        // below can tell it apart.
        var fulfillmentId = await _db.OrderFulfillments
            .Where(f => f.OrderId == orderId.Value && f.FulfillmentNumber == fulfillmentNumber)
            .Select(f => (Guid?)f.Id)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (fulfillmentId is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find fulfillment {fulfillmentNumber} of order {orderNumber}.");
        }

        return await DeleteFulfillmentsAsync(orderId.Value, [fulfillmentId.Value]).ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes fulfillments of one order with their packages, package items, packs and documents.
    /// Refused when one is being packed on a device.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteFulfillmentsAsync(Guid orderId, IEnumerable<Guid> fulfillmentIds, string? deletedBy = null)
    {
        // Duplicate ids are collapsed first so that the count check below compares like with like.
        // A null or empty input is a validation error.
        var ids = fulfillmentIds?.Distinct().ToList() ?? [];
        if (ids.Count == 0)
        {
            return Error.Validation("General.Validation", "Specify at least one fulfillment to delete.");
        }

        if (!await _db.SalesOrders.AnyAsync(o => o.Id == orderId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // Filtering on the order as well means the id of another order's fulfillment is reported
        // as missing rather than deleted. Active is computed in the query from the PackActive
        // flags of the consolidation's lines.
        var fulfillments = await _db.OrderFulfillments
            .AsNoTracking()
            .Where(f => ids.Contains(f.Id) && f.OrderId == orderId)
            .Select(f => new
            {
                f.Id,
                f.OrderFulfillmentNumber,
                Active = f.FulfillableConsolidation.Lines.OfType<FulfillableConsolidationLine>().Any(l => l.PackActive),
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // Any shortfall fails the whole call. For ids A and B where only A belongs to the order,
        // the error lists B and nothing is deleted.
        if (fulfillments.Count != ids.Count)
        {
            var missing = ids.Except(fulfillments.Select(f => f.Id));
            return Error.NotFound("General.NotFound", $"Could not find fulfillments of the order with the following IDs: {string.Join(", ", missing)}.");
        }

        // The active check runs only after every id has been found, and one active fulfillment
        // blocks the deletion of all of them.
        var active = fulfillments.FirstOrDefault(f => f.Active);
        if (active is not null)
        {
            return Error.Conflict("General.Conflict", $"Order fulfillment {active.OrderFulfillmentNumber} is active on a device.");
        }

        // The history entries are recorded after the removal is requested, and the save below runs
        // before the order's statuses are recalculated.
        await OrderGraphRemoval.RemoveFulfillmentsAsync(_db, ids).ConfigureAwait(false);
        foreach (var fulfillment in fulfillments)
        {
            AddHistoryLog(fulfillment.OrderFulfillmentNumber, HistoryLogRecordType.OrderFulfillmentDeleted, deletedBy, null);
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return await RecalculateStatusesCoreAsync([orderId], true).ConfigureAwait(false);
    }

    private async Task<ErrorOr<List<OrderFulfillment>>> LoadFulfillmentsAsync(Guid orderId)
    {
        if (!await _db.SalesOrders.AnyAsync(o => o.Id == orderId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        return await _db.OrderFulfillments
            .Where(f => f.OrderId == orderId)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes the packs in the fulfillments' packages (and the unpackaged packs of their
    /// consolidations), empties the packages and sets the consolidation lines back to not packed; a
    /// held fulfillment stays held, any other goes back to Available.
    /// </summary>
    private async Task<ErrorOr<Success>> ResetPacksCoreAsync(IReadOnlyCollection<Guid> fulfillmentIds, string? updatedBy)
    {
        // Fulfillments are loaded tracked, with their consolidation lines, because both are
        // changed in place and saved at the end. Fulfillments that share a consolidation see the
        // same tracked line objects, and Distinct keeps each line once.
        var fulfillments = await _db.OrderFulfillments
            .Include(f => f.FulfillableConsolidation)
            .ThenInclude(c => c.Lines)
            .Where(f => fulfillmentIds.Contains(f.Id))
            .ToListAsync()
            .ConfigureAwait(false);

        var lines = fulfillments
            .SelectMany(f => f.FulfillableConsolidation.Lines.OfType<FulfillableConsolidationLine>())
            .Distinct()
            .ToList();

        // The active check runs before anything is deleted, so a Conflict leaves every pack,
        // package item and line unchanged.
        var active = fulfillments.FirstOrDefault(f => f.FulfillableConsolidation.Lines.OfType<FulfillableConsolidationLine>().Any(l => l.PackActive));
        if (active is not null)
        {
            return Error.Conflict("General.Conflict", $"Order fulfillment {active.OrderFulfillmentNumber} is active on a device.");
        }

        var consolidationIds = fulfillments.Select(f => f.FulfillableConsolidationId).Distinct().ToList();
        var ids = fulfillments.Select(f => f.Id).ToList();

        // Packs inside a package are matched through the package's fulfillment, and packs not yet
        // in a package through their line's consolidation. Both deletions are only queued here and
        // take effect in the save at the end.
        _db.Packs.RemoveRange(await _db.Packs
            .Where(p => (p.ShippingPackageId != null && ids.Contains(p.ShippingPackage!.OrderFulfillmentId))
                        || (p.ShippingPackageId == null && consolidationIds.Contains(p.FulfillableConsolidationLine.ConsolidationId)))
            .ToListAsync()
            .ConfigureAwait(false));
        _db.ShippingPackageItems.RemoveRange(await _db.ShippingPackageItems
            .Where(i => ids.Contains(i.ShippingPackage.OrderFulfillmentId))
            .ToListAsync()
            .ConfigureAwait(false));

        foreach (var line in lines)
        {
            line.PackStatus = PackStatus.NotPacked;
            line.PackedBy = null;
            line.PackingStartedUtc = null;
            line.PackingCompletedUtc = null;
        }

        // A held fulfillment keeps OnHold. Any other status, Complete included, goes back to
        // Available, and both progress timestamps are cleared.
        foreach (var fulfillment in fulfillments)
        {
            if (fulfillment.Status != OrderFulfillmentStatus.OnHold)
            {
                fulfillment.Status = OrderFulfillmentStatus.Available;
            }

            fulfillment.InProgressUtc = null;
            fulfillment.CompletedUtc = null;
            TouchFulfillment(fulfillment, updatedBy);
            AddHistoryLog(fulfillment.OrderFulfillmentNumber, HistoryLogRecordType.ResetPacks, updatedBy, null);
        }

        return await SaveFulfillmentsAsync(fulfillments).ConfigureAwait(false);
    }

    /// <summary>
    /// The event is published only after the save, and only when something changed. The result is
    /// always Success.
    /// </summary>
    private async Task<ErrorOr<Success>> SaveFulfillmentsAsync(IReadOnlyList<OrderFulfillment> changed)
    {
        await _db.SaveChangesAsync().ConfigureAwait(false);

        if (changed.Count > 0)
        {
            await _publisher.Publish(new OrderFulfillmentStateChangedEvent(
                changed.Select(f => new OrderFulfillmentStateChange(f.Id, f.OrderId)).ToList())).ConfigureAwait(false);
        }

        return Result.Success;
    }

    /// <summary>
    /// A blank user leaves the previous UpdatedBy in place, but the update time is set on every
    /// call.
    /// </summary>
    private static void TouchFulfillment(OrderFulfillment fulfillment, string? updatedBy)
    {
        if (!string.IsNullOrWhiteSpace(updatedBy))
        {
            fulfillment.UpdatedBy = updatedBy;
        }

        fulfillment.UpdatedDateTime = DateTime.UtcNow;
    }
}
