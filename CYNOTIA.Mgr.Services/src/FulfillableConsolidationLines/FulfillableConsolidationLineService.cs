/*
 * Edits and deletes single fulfillable consolidation lines and computes open quantities per item.
 * Update and delete both validate first, save through the shared context and only then publish a
 * state-changed event for the parent consolidation. The three quantity methods read one untracked
 * query of open lines, projecting each line's quantity and its summed pack quantity. Per-line
 * totals are clamped at zero and then added up, either for one item or grouped per item, and the
 * breakdown method wraps the grouped totals.
 */
using ErrorOr;

using Mediator;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketConsolidations;
using CYNOTIA.Mgr.Services.FulfillableConsolidationLines.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidationLines;

public class FulfillableConsolidationLineService: IFulfillableConsolidationLineService
{
    /// <summary>
    /// Update and delete load tracked entities from this context, so calling SaveChangesAsync
    /// writes their edits or removal.
    /// </summary>
    private readonly ManagerContext _db;
    /// <summary>
    /// Used only after a successful save, so no event is raised for rejected or unchanged requests.
    /// </summary>
    private readonly IPublisher _publisher;

    public FulfillableConsolidationLineService(ManagerContext db, IPublisher publisher)
    {
        _db    = db;
        _publisher = publisher;
    }

    /// <summary>
    /// Checks run in order: a negative quantity is rejected before any database read, then a
    /// missing line or a missing device returns NotFound.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(UpdateFulfillableConsolidationLine data)
    {
        if (data.Quantity < 0)
        {
            return Error.Validation(
                "General.Validation",
                "Consolidation line quantity must be zero or greater.");
        }

        var line = await _db.FulfillableConsolidationLines
            .FirstOrDefaultAsync(l => l.Id == data.Id)
            .ConfigureAwait(false);

        if (line is null)
        {
            return Error.NotFound("General.NotFound", "Consolidation line not found.");
        }

        // A null DeviceId skips this check and is still applied below, which clears any device
        // already set on the line.
        if (data.DeviceId is { } devId &&
            !await _db.Devices.AnyAsync(d => d.Id == devId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Can't find device.");
        }

        // Example: a stored line with quantity 5 and device 3 receives 5 and 3, so nothing is
        // saved or published. Receiving 5 and null clears the device, and the line is saved and an
        // event is published.
        var changed = false;

        if (line.Quantity != data.Quantity)
        {
            line.Quantity = data.Quantity;
            changed       = true;
        }

        if (line.DeviceId != data.DeviceId)
        {
            line.DeviceId = data.DeviceId;
            changed       = true;
        }

        if (!changed)
        {
            return Result.Success;
        }

        // The timestamp moves only when a field really changed.
        line.UpdatedDateTime = DateTime.UtcNow;
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Publish on the parent consolidation so listeners see the change.
        await _publisher
            .Publish(new PickTicketConsolidationStateChangedEvent(
                line.ConsolidationId,
                PickTicketConsolidationType.Fulfillable))
            .ConfigureAwait(false);

        return Result.Success;
    }
    
    /// <returns>Total open quantity (needed − packed) across the item's open lines.</returns>
    public async Task<int> GetTotalOpenLineQtyForItemAsync(int itemId)
    {
        // Pack.Quantity sum is coalesced to 0 for lines without packs.
        // Fetch the rows, then apply Math.Max client-side.
        var lines = await OpenLinesForItemsQuery(new[] { itemId })
            .Select(l => new
            {
                l.ItemMasterId,
                Quantity = l.Quantity,
                Packed = l.Packs.Sum(p => (int?)p.Quantity) ?? 0
            })
            .ToListAsync().ConfigureAwait(false);

        // Clamping each line keeps an over-packed line from cancelling out another line. Lines (10
        // needed, 4 packed) and (3 needed, 5 packed) give 6 + 0 = 6, not 4.
        return lines.Sum(l => Math.Max(0, l.Quantity - l.Packed));
    }

    /// Computes the total open quantity (needed − packed) per item.
    public async Task<Dictionary<int, int>> GetTotalOpenLineQtyForItemsAsync(IEnumerable<int> itemIds)
    {
        // A null or empty input returns an empty dictionary without querying. Items with no open
        // lines are left out of the result rather than mapped to zero.
        var ids = itemIds?.ToList() ?? new List<int>();
        if (ids.Count == 0)
        {
            return new Dictionary<int, int>();
        }

        // Fetch the rows, then apply Math.Max client-side before grouping by item.
        var lines = await OpenLinesForItemsQuery(ids)
            .Select(l => new
            {
                l.ItemMasterId,
                Quantity = l.Quantity,
                Packed = l.Packs.Sum(p => (int?)p.Quantity) ?? 0
            })
            .ToListAsync().ConfigureAwait(false);

        // Each line is clamped before the per-item sum, which matches the single-item method.
        return lines
            .GroupBy(l => l.ItemMasterId)
            .ToDictionary(g => g.Key, g => g.Sum(l => Math.Max(0, l.Quantity - l.Packed)));
    }

    /// Same aggregate as <see cref="GetTotalOpenLineQtyForItemsAsync"/>,
    /// with each item's total wrapped in a single-entry list.
    public async Task<Dictionary<int, List<OpenConsolidationLineQuantityFiltered>>> GetTotalOpenLineQtyForItemsByBreakdownAsync(IEnumerable<int> itemIds)
    {
        // The result holds the same keys as the totals, so items with no open lines are absent
        // here too.
        var totalsByItem = await GetTotalOpenLineQtyForItemsAsync(itemIds).ConfigureAwait(false);
        var breakdown    = new Dictionary<int, List<OpenConsolidationLineQuantityFiltered>>(totalsByItem.Count);

        foreach (var (itemId, totalQty) in totalsByItem)
        {
            breakdown[itemId] = new List<OpenConsolidationLineQuantityFiltered>(1)
            {
                new OpenConsolidationLineQuantityFiltered
                {
                    Quantity = totalQty,
                }
            };
        }

        return breakdown;
    }
    
    /// <summary>
    /// Checks run in order: the line must exist, must not be actively packing, and must have no
    /// packs and no shipping package items. Any failed check returns an error with nothing changed.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(Guid lineId)
    {
        var line = await _db.FulfillableConsolidationLines
            .FirstOrDefaultAsync(l => l.Id == lineId)
            .ConfigureAwait(false);

        if (line is null)
        {
            return Error.NotFound(
                "General.NotFound",
                "A consolidation line with the provided ID could not be found.");
        }

        if (line.PackActive)
        {
            return Error.Validation(
                "General.Validation",
                "Cannot delete a consolidation line that is currently being packed.");
        }

        // The line was loaded without related rows, so packs are checked by foreign key against
        // the Packs set.
        var hasPacks = await _db.Packs
            .AnyAsync(p => p.FulfillableConsolidationLineId == lineId)
            .ConfigureAwait(false);

        if (hasPacks)
        {
            return Error.Validation(
                "General.Validation",
                "Cannot delete a consolidation line that has packs recorded against it.");
        }

        var hasShippingBoxItems = await _db.ShippingPackageItems
            .AnyAsync(spi => spi.FulfillableConsolidationLineId == lineId)
            .ConfigureAwait(false);

        if (hasShippingBoxItems)
        {
            return Error.Validation(
                "General.Validation",
                "Cannot delete a consolidation line that has shipping box items against it.");
        }

        // Capture the parent id before the Remove() / SaveChanges round-trip drops the row.
        var consolidationId = line.ConsolidationId;

        // The event is published only after SaveChangesAsync completes.
        _db.FulfillableConsolidationLines.Remove(line);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Publish on the parent consolidation once the row has been deleted.
        await _publisher.Publish(new PickTicketConsolidationStateChangedEvent(
            consolidationId, PickTicketConsolidationType.Fulfillable)).ConfigureAwait(false);

        return Result.Success;
    }

    #region Query Helpers

    /// Returns the open FulfillableConsolidationLines for the given items, excluding lines on
    /// completed/short Consolidations (parent.Status) and lines whose own PackStatus is
    /// Complete, ShortPick, or Confirmed.
    ///
    /// The query is untracked, so the returned set is read-only.
    private IQueryable<FulfillableConsolidationLine> OpenLinesForItemsQuery(IReadOnlyList<int> itemIds) =>
        _db.FulfillableConsolidationLines
            .AsNoTracking()
            .Where(l =>
                 itemIds.Contains(l.ItemMasterId)
                 && l.PackStatus != PackStatus.Packed
                 && l.PackStatus != PackStatus.PackedWithShortPacks
                 && l.PackStatus != PackStatus.Skipped
                 && l.Consolidation.Status != PickTicketConsolidationStatus.Completed
                 && l.Consolidation.Status != PickTicketConsolidationStatus.Cancelled);

    #endregion
}
