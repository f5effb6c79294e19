using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using LinqKit;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.AppSetting;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Services.Allocation.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy
{
    /// <summary>
    /// Obsolete, but still a full ILegacyAllocationService. The sync overload, the async overload
    /// and the overload restricted to locations each run their own copy of the algorithm, so a
    /// change to one is not applied to the others.
    /// </summary>
    [Obsolete]
    /// <summary>
    /// Allocation service that performs minimal grabs. The inventory with lowest allocation sequence is grabbed the committed amount unless
    /// it is already below committed amount, in which case the next inventory is grabbed the committed amount, so forth until the 
    /// demand is satisfied.
    /// </summary>
    public class LegacyAllocationMinGrabService : LegacyAllocationServiceBase, ILegacyAllocationService
    {
        public LegacyAllocationMinGrabService(ILogger<LegacyAllocationServiceBase> logger, ManagerContext db, IAppSettingsService appSettingsService, ILegacyLocationService locationService) : base(logger, db, appSettingsService, locationService)
        {
        }

        /// <summary>
        /// Returns the IDs of lines handled in this call plus those from the recursive pass over
        /// split-off remainders. Lines that get a single location for their whole item group are
        /// not added to the result. Any exception ends in an empty result, even though
        /// ExecuteUpdate and SaveChanges calls made earlier have already been written to the
        /// database.
        /// </summary>
        public override IEnumerable<int> AllocateOrderLines(IEnumerable<int> lineIds)
        {
            try
            {
                var rtn = new List<int>();
                // Lines with a null location or this location are treated as still pending, so
                // re-running allocation picks up lines that were marked unknown before.
                var unknownId = _locationService.GetUnknownLocationId();

                // Get all available inventories by item for given order lines:
                //   - get item committed totals for all pending order lines in warehouse (without pick location or with unknown location)
                //   - and available inventories for all items in order lines to allocate (from it, remove any unavailable inventory)
                var itemCommittedMap = _db.OrderDetails.Where(od =>
                    lineIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocationId == unknownId))
                    .GroupBy(od => od.ItemMasterId).Select(g => new { ItemId = g.Key, TotalQty = g.Sum(od => od.Quantity) })
                    .OrderBy(x => x.ItemId).ToDictionary(x => x.ItemId, x => x.TotalQty);

                // Sort available inventories by allocation sequence and create dates in ascending order, grouped by item
                var itemInventoriesMap = _db.OrderDetails.Where(od =>
                    lineIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocationId == unknownId))
                    .OrderBy(od => od.OrderHeader.Sequence)
                    .ThenBy(od => od.OrderHeader.CreateDateTime).ThenBy(od => od.Sequence)
                    .GroupBy(od => od.ItemMasterId).ToDictionary(g => g.Key, g => g.Select(od => od.Id));
                // Holds the IDs of remainder lines created by splits. They are stored with no pick
                // location, so the recursive call at the end finds them through the same pending
                // filter.
                var unknowns = new List<int>();

                // Iterate the map
                var remainingUnknownOrderLineIds = new HashSet<int>();

                // Each key is an item, and each value holds that item's pending line IDs in order
                // of header sequence, then header create time, then line sequence. Lines earlier
                // in this order take stock first.
                foreach (var kvp in itemInventoriesMap)
                {
                    // Only stock with a positive quantity is kept. In the split loops below, the
                    // Quantity values on this list are reduced in memory, which stops later lines
                    // of the same item from claiming stock an earlier line took. Those reductions
                    // are never saved.
                    var inventories = GetAllAvailableInventories([kvp.Key], null).Where(i => i.Quantity > 0).ToList();
                    // A single location is used only if it holds at least the item's total
                    // committed quantity. For example, pending lines of 4 and 6 total 10, so stock
                    // of 12 qualifies and stock of 8 does not. The lookup cannot miss, because
                    // inventories were fetched only for kvp.Key, which is also a key of
                    // itemCommittedMap. Pick-last stock is never chosen here.
                    var firstInv = inventories
                        .Where(i => !i.PickLast && !(i.Quantity < itemCommittedMap[i.ItemMasterId]))
                        .OrderBy(i => i.AllocationSequence).ThenBy(i => i.CreateDateTime)
                        .FirstOrDefault();

                    // Set chosen inventory as the pick location for all order lines to be allocated
                    if (firstInv != null)
                    {
                        // ExecuteUpdate runs at once against the database and bypasses the change
                        // tracker. Entities already tracked in this context keep their old
                        // PickLocationId.
                        _db.OrderDetails
                            .Where(od => kvp.Value.Contains(od.Id))
                            .ExecuteUpdate(x => x.SetProperty(od => od.PickLocationId, od => firstInv.LocationId));
                        // The whole item group is settled by one location, so per-line splitting
                        // is skipped.
                        continue;
                    }

                    // Each line is loaded tracked, so the edits below are saved by the next
                    // SaveChanges. First throws if the line was deleted after the maps were built.
                    foreach (var orderLineId in kvp.Value)
                    {
                        // Iteratively allocate min needed quantity in shortest possible locations, until order line quantity met
                        var orderLine = _db.OrderDetails.Include(od => od.OrderHeader).First(l => l.Id == orderLineId);
                        // availQty is the quantity of this line still to place, not the stock on
                        // hand.
                        var availQty = orderLine.Quantity;
    
                        // This is set only when a line is split. A line that fits whole in one
                        // location leaves it false and goes on to the next block.
                        var fullyAllocated = false;

                        // Find inventories with available quantity, and one big enough to cover amount to allocate 
                        var allocationSequence = inventories
                            .Where(i => !i.PickLast && i.Quantity > 0)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenByDescending(i => i.Quantity).ToList();

                        // First try to split inventories 
                        foreach (var inv in allocationSequence)
                        {
                            try
                            {
                                // Earlier lines of the same item may have drained this entry to
                                // zero.
                                if (inv.Quantity <= 0)
                                    continue;

                                if (availQty <= 0)
                                    break;

                                // Whole line fits. The line keeps its quantity and takes this
                                // location only if it had none (null or unknown).
                                if (availQty <= inv.Quantity)
                                {
                                    // Just update the existing order line
                                    // If this is the first location, set it as the pick location, otherwise leave it as is
                                    if (orderLine.PickLocationId == null || orderLine.PickLocationId == unknownId)
                                        orderLine.PickLocationId = inv.LocationId;
                                    // Reserves the stock in memory for the next line of the same
                                    // item.
                                    inv.Quantity -= availQty;
                                    // Only one location is assigned per pass. Stock used for this
                                    // line is therefore never recorded as split.
                                    break;
                                }
                                else
                                {
                                    // Try allocating over multiple locations
                                    // Update the existing order line
                                    orderLine.Quantity = inv.Quantity;
                                    // Split: the line is cut down to what this location holds, and
                                    // the rest moves to a new line. For example, line 10 with
                                    // stock 6 becomes line 6 here plus a new line of 4.
                                    if (orderLine.PickLocationId == null || orderLine.PickLocationId == unknownId)
                                        orderLine.PickLocationId = inv.LocationId;
                                    // Subtract before zeroing. The new line takes this remainder.
                                    availQty -= inv.Quantity;
                                    inv.Quantity = 0;

                                    // Add a new order line for the remaining quantity
                                    var newOrderLine = new OrderDetail
                                    {
                                        LineNumber = orderLine.LineNumber,
                                        LineValue = orderLine.LineValue,
                                        Notes = orderLine.Notes,
                                        Quantity = availQty,
                                        Sequence = orderLine.Sequence,
                                        OrderHeaderId = orderLine.OrderHeaderId,
                                        ItemMasterId = orderLine.ItemMasterId,
                                        DeviceId = orderLine.DeviceId,
                                        OrderDetailPicks = new List<OrderDetailPick>(),
                                        HostId = orderLine.HostId,
                                        PresentationPriority = orderLine.PresentationPriority,
                                        Color = orderLine.Color,
                                        BundleNumber = orderLine.BundleNumber
                                    };
                                    // SaveChanges is needed here so the new line gets its
                                    // database-generated Id before that Id is queued. It also
                                    // saves the changed quantity and location of the current line.
                                    _db.OrderDetails.Add(newOrderLine);
                                    _db.SaveChanges();
                                    // The split counts as fully handled because the remainder is
                                    // allocated by the recursive call, not in this pass.
                                    fullyAllocated = true;

                                    // Add the ID to a list to allocate later
                                    unknowns.Add(newOrderLine.Id);
                                    // Stop after one split. The remainder is not matched against
                                    // the next location in this loop.
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one location is logged and ends the whole call, so a
                                // split is never left half done.
                                _logger.LogError(ex, "Allocation Error");
                                throw;
                            }
                        }

                        // Try allocating only the remaining quantity in the best-fit location, skip lines that are allocatable
                        if (!fullyAllocated)
                        {
                            // Reads a separate list from the database for this line, so the list
                            // holding the in-memory reservations is kept for the next line.
                            var lineInventories = GetAllAvailableInventories([orderLine.ItemMasterId], null).Where(i => i.Quantity > 0).ToList();
                            var bestFitAllocation = lineInventories.Where(i => !i.PickLast)
                                .OrderBy(i => i.AllocationSequence)
                                .ThenByDescending(i => i.Quantity).ToList();
                            // Deferred query that lists locations able to cover the whole
                            // remaining quantity.
                            var allocatableLocations = bestFitAllocation.Where(i => i.Quantity >= availQty);

                            // If some location can cover the line, the line is skipped. It is
                            // neither marked unknown nor added to the result.
                            if (allocatableLocations.Any())
                                continue;

                            // Allocate multiple locations
                            var allocations = lineInventories.OrderBy(i => i.AllocationSequence)
                                                               .ThenByDescending(i => i.Quantity).ToList();
                            // Unlike the first pass, pick-last stock is included here.
                            foreach (var inv in allocations)
                            {
                                try
                                {
                                    if (inv.Quantity <= 0)
                                        continue;

                                    if (availQty <= 0)
                                        break;

                                    // Same whole-fit rule as the first pass.
                                    if (availQty <= inv.Quantity)
                                    {
                                        // Just update the existing order line
                                        // If this is the first location, set it as the pick location, otherwise leave it as is
                                        if (orderLine.PickLocationId == null || orderLine.PickLocationId == unknownId)
                                            orderLine.PickLocationId = inv.LocationId;
                                        inv.Quantity -= availQty;
                                        break;
                                    }
                                    else
                                    {
                                        // Update the existing order line
                                        orderLine.Quantity = inv.Quantity;
                                        // If this is the first location, set it as the pick location, otherwise leave it as is
                                        orderLine.PickLocationId = inv.LocationId;
                                        // Same split as the first pass, but the location is
                                        // overwritten even if the line already had one.
                                        availQty -= inv.Quantity;
                                        inv.Quantity = 0;

                                        // Add a new order line for the remaining quantity
                                        var newOrderLine = new OrderDetail
                                        {
                                            LineNumber = orderLine.LineNumber,
                                            LineValue = orderLine.LineValue,
                                            Notes = orderLine.Notes,
                                            Quantity = availQty,
                                            Sequence = orderLine.Sequence,
                                            OrderHeaderId = orderLine.OrderHeaderId,
                                            ItemMasterId = orderLine.ItemMasterId,
                                            DeviceId = orderLine.DeviceId,
                                            OrderDetailPicks = new List<OrderDetailPick>(),
                                            HostId = orderLine.HostId,
                                            PresentationPriority = orderLine.PresentationPriority,
                                            Color = orderLine.Color,
                                            BundleNumber = orderLine.BundleNumber
                                        };
                                        _db.OrderDetails.Add(newOrderLine);
                                        // Needed to get the new line's Id, as in the first pass.
                                        _db.SaveChanges();
                                        fullyAllocated = true;

                                        // Add the ID to a list to allocate later
                                        unknowns.Add(newOrderLine.Id);
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logger.LogError(ex, "Allocation Error");
                                    throw;
                                }
                            }

                            // Try allocating only the remaining quantity in the best-fit location, skip lines that are allocatable
                            lineInventories = GetAllAvailableInventories([orderLine.ItemMasterId], null).Where(i => i.Quantity > 0).ToList();

                            // If any stock remains for the item, the line is skipped without being
                            // marked or returned.
                            if (lineInventories.OrderBy(i => i.AllocationSequence)
                                                               .ThenByDescending(i => i.Quantity).ToList().Any())
                                continue;
                        }
                        // Mark the line as unknown
                        if (orderLine.PickLocationId == null || orderLine.PickLocationId == unknownId)
                            remainingUnknownOrderLineIds.Add(orderLine.Id);

                        // Reached only when no stock remains, or after a split in the first pass.
                        // The line ID is added whether or not it got a location.
                        rtn.Add(orderLineId);
                    }
                }

                // Save Allocations
                _db.SaveChanges();

                // Lines that got no real location are written back to the unknown location. This
                // makes them match the pending filter on a later run.
                if (remainingUnknownOrderLineIds.Any())
                {
                    _db.OrderDetails
                        .Where(od => remainingUnknownOrderLineIds.Contains(od.Id))
                        .ExecuteUpdate(x => x.SetProperty(od => od.PickLocationId, od => unknownId));
                }

                if (unknowns.Any())
                {
                    // Recursion ends when no split happens in a pass. Each split adds one new line
                    // for its remainder.
                    var allocatedIds = AllocateOrderLines(unknowns);
                    rtn.AddRange(allocatedIds);
                }

                return rtn;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Allocation Error");
                return Array.Empty<int>();
            }
        }

        /// <summary>
        /// Async version of the same algorithm. It differs from the sync version in which IDs it
        /// returns and in how it treats a line that cannot be found.
        /// </summary>
        public async override Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds)
        {
            try
            {
                var rtn = new List<int>();
                var unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

                // Get all available inventories by item for given order lines:
                //   - get item committed totals for all pending order lines in warehouse (without pick location or with unknown location)
                //   - and available inventories for all items in order lines to allocate (from it, remove any unavailable inventory)
                var itemCommittedMap = await _db.OrderDetails.Where(od =>
                    lineIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocationId == unknownId))
                    .GroupBy(od => od.ItemMasterId).Select(g => new { ItemId = g.Key, TotalQty = g.Sum(od => od.Quantity) })
                    .OrderBy(x => x.ItemId).ToDictionaryAsync(x => x.ItemId, x => x.TotalQty).ConfigureAwait(false);

                // Sort available inventories by allocation sequence and create dates in ascending order, grouped by item
                var itemInventoriesMap = await _db.OrderDetails.Where(od =>
                    lineIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocationId == unknownId))
                    .OrderBy(od => od.OrderHeader.Sequence)
                    .ThenBy(od => od.OrderHeader.CreateDateTime).ThenBy(od => od.Sequence)
                    .GroupBy(od => od.ItemMasterId).ToDictionaryAsync(g => g.Key, g => g.Select(od => od.Id))
                    .ConfigureAwait(false);
                var unknowns = new List<int>();

                // Iterate the map
                var remainingUnknownOrderLineIds = new HashSet<int>();

                foreach (var kvp in itemInventoriesMap)
                {
                    // Same in-memory reservation list as the sync version.
                    var inventories = (await GetAllAvailableInventoriesAsync([kvp.Key], null).ConfigureAwait(false)).Where(i => i.Quantity > 0).ToList();
                    // Single location must cover the item's total committed quantity. See the sync
                    // example: 4 + 6 = 10 needs stock of at least 10.
                    var firstInv = inventories
                        .Where(i => !i.PickLast && !(i.Quantity < itemCommittedMap[i.ItemMasterId]))
                        .OrderBy(i => i.AllocationSequence).ThenBy(i => i.CreateDateTime)
                        .FirstOrDefault();

                    // Set chosen inventory as the pick location for all order lines to be allocated
                    if (firstInv != null)
                    {
                        // Runs at once, outside the change tracker, the same as the sync version.
                        await _db.OrderDetails
                            .Where(od => kvp.Value.Contains(od.Id))
                            .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, od => firstInv.LocationId))
                            .ConfigureAwait(false);
                        // Unlike the sync version, lines placed in one location are reported as
                        // allocated.
                        rtn.AddRange(kvp.Value);
                        continue;
                    }

                    foreach (var orderLineId in kvp.Value)
                    {
                        // Iteratively allocate min needed quantity in shortest possible locations, until order line quantity met
                        var l = await _db.OrderDetails.Include(od => od.OrderHeader).FirstOrDefaultAsync(l => l.Id == orderLineId).ConfigureAwait(false);
                        if (l == null)
                            continue;

                        var fullyAllocated = false;
                        // Quantity of this line still to place.
                        var availQty = l.Quantity;

                        // Find inventories with available quantity, and one big enough to cover amount to allocate 
                        var allocationSequence = inventories
                            .Where(i => !i.PickLast)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenByDescending(i => i.Quantity).ToList();

                        // First try to split inventories 
                        foreach (var inv in allocationSequence)
                        {
                            try
                            {
                                // Entries drained by earlier lines of the same item are skipped.
                                if (inv.Quantity <= 0)
                                    continue;

                                if (availQty <= 0)
                                    break;

                                // Whole line fits, so only an empty or unknown location is
                                // replaced.
                                if (availQty <= inv.Quantity)
                                {
                                    // Just update the existing order line
                                    // If this is the first location, set it as the pick location, otherwise leave it as is
                                    if (l.PickLocationId == null || l.PickLocationId == unknownId)
                                        l.PickLocationId = inv.LocationId;
                                    // Reserves stock in memory for the next line of this item.
                                    inv.Quantity -= availQty;
                                    break;
                                }
                                else
                                {
                                    // Try allocating over multiple locations
                                    // Update the existing order line
                                    l.Quantity = inv.Quantity;
                                    if (l.PickLocationId == null || l.PickLocationId == unknownId)
                                        l.PickLocationId = inv.LocationId;
                                    availQty -= inv.Quantity;
                                    inv.Quantity = 0;

                                    // Add a new order line for the remaining quantity
                                    var newOrderLine = new OrderDetail
                                    {
                                        LineNumber = l.LineNumber,
                                        LineValue = l.LineValue,
                                        Notes = l.Notes,
                                        Quantity = availQty,
                                        Sequence = l.Sequence,
                                        OrderHeaderId = l.OrderHeaderId,
                                        ItemMasterId = l.ItemMasterId,
                                        DeviceId = l.DeviceId,
                                        OrderDetailPicks = new List<OrderDetailPick>(),
                                        HostId = l.HostId,
                                        PresentationPriority = l.PresentationPriority,
                                        Color = l.Color,
                                        BundleNumber = l.BundleNumber
                                    };

                                    // SaveChangesAsync also saves the current line's reduced
                                    // quantity and location, and gives the new line its Id.
                                    _db.OrderDetails.Add(newOrderLine);
                                    await _db.SaveChangesAsync().ConfigureAwait(false);
                                    // The remainder is treated as handled because it is queued for
                                    // the recursive pass.
                                    fullyAllocated = true;

                                    // Add the ID to a list to allocate later
                                    unknowns.Add(newOrderLine.Id);
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // One failing location is logged and ends the whole call.
                                _logger.LogError(ex, "Allocation Error");
                                throw;
                            }
                        }

                        // Try allocating only the remaining quantity in the best-fit location, skip lines that are allocatable
                        if (!fullyAllocated)
                        {
                            // Fresh read without the in-memory reservations.
                            var lineInventories = (await GetAllAvailableInventoriesAsync([l.ItemMasterId], null).ConfigureAwait(false)).Where(i => i.Quantity > 0).ToList();
                            allocationSequence = lineInventories.Where(i => !i.PickLast)
                                .OrderBy(i => i.AllocationSequence)
                                .ThenByDescending(i => i.Quantity).ToList();

                            // Any non-pick-last stock is enough to skip the line here. It is
                            // reported only if it already holds a real location.
                            if (allocationSequence.Any())
                            {
                                if (l.PickLocationId != null && l.PickLocationId != unknownId)
                                    rtn.Add(orderLineId);
                                continue;
                            }

                            // Allocate multiple locations
                            var allocations = lineInventories.OrderBy(i => i.AllocationSequence)
                                                               .ThenByDescending(i => i.Quantity).ToList();
                            // Pick-last stock is allowed in this second pass.
                            foreach (var inv in allocations)
                            {
                                try
                                {
                                    if (inv.Quantity <= 0)
                                        continue;

                                    if (availQty <= 0)
                                        break;

                                    if (availQty <= inv.Quantity)
                                    {
                                        // Just update the existing order line
                                        // If this is the first location, set it as the pick location, otherwise leave it as is
                                        if (l.PickLocationId == null || l.PickLocationId == unknownId)
                                            l.PickLocationId = inv.LocationId;
                                        inv.Quantity -= availQty;
                                        break;
                                    }
                                    else
                                    {
                                        // Update the existing order line
                                        l.Quantity = inv.Quantity;
                                        // Overwrites any location already set, as in the sync
                                        // second pass.
                                        l.PickLocationId = inv.LocationId;
                                        availQty -= inv.Quantity;
                                        inv.Quantity = 0;

                                        // Add a new order line for the remaining quantity
                                        var newOrderLine = new OrderDetail
                                        {
                                            LineNumber = l.LineNumber,
                                            LineValue = l.LineValue,
                                            Notes = l.Notes,
                                            Quantity = availQty,
                                            Sequence = l.Sequence,
                                            OrderHeaderId = l.OrderHeaderId,
                                            ItemMasterId = l.ItemMasterId,
                                            DeviceId = l.DeviceId,
                                            OrderDetailPicks = new List<OrderDetailPick>(),
                                            HostId = l.HostId,
                                            PresentationPriority = l.PresentationPriority,
                                            Color = l.Color,
                                            BundleNumber = l.BundleNumber
                                        };

                                        _db.OrderDetails.Add(newOrderLine);
                                        // Needed before queuing, so the new line's Id is known.
                                        await _db.SaveChangesAsync().ConfigureAwait(false);
                                        fullyAllocated = true;

                                        // Add the ID to a list to allocate later
                                        unknowns.Add(newOrderLine.Id);
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logger.LogError(ex, "Allocation Error");
                                    throw;
                                }
                            }

                            // Fresh read to decide whether the line is left as it is.
                            lineInventories = (await GetAllAvailableInventoriesAsync([l.ItemMasterId], null).ConfigureAwait(false)).Where(i => i.Quantity > 0).ToList();

                            // With any stock left the line is skipped, and is reported only if it
                            // has a real location.
                            if (lineInventories.OrderBy(i => i.AllocationSequence)
                                                               .ThenByDescending(i => i.Quantity).ToList().Any())
                            {
                                if (l.PickLocationId != null && l.PickLocationId != unknownId)
                                    rtn.Add(orderLineId);
                                continue;
                            }
                        }

                        // Mark the line as unknown
                        if (l.PickLocationId == null || l.PickLocationId == unknownId)
                            remainingUnknownOrderLineIds.Add(l.Id);

                        // Reached when nothing is left for the item, or after a first-pass split.
                        rtn.Add(orderLineId);
                    }
                }

                // Save Allocations
                await _db.SaveChangesAsync().ConfigureAwait(false);

                // Unplaced lines are stored with the unknown location so later runs pick them up
                // again.
                if (remainingUnknownOrderLineIds.Any())
                {
                    await _db.OrderDetails
                        .Where(od => remainingUnknownOrderLineIds.Contains(od.Id))
                        .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, od => unknownId))
                        .ConfigureAwait(false);
                }

                if (unknowns.Any())
                {
                    // Each split adds one remainder line, and recursion stops once a pass makes no
                    // split.
                    var allocatedIds = await AllocateOrderLinesAsync(unknowns).ConfigureAwait(false);
                    rtn.AddRange(allocatedIds);
                }

                return rtn;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Allocation Error");
                return Array.Empty<int>();
            }
        }

        /// <summary>
        /// Allocation limited to the given locations.
        /// </summary>
        public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
        {
            try
            {
                return await DoAllocateOrderLinesAsync(lineIds, locIds);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Allocation Error");
                return Array.Empty<int>();
            }
        }

        /// <summary>
        /// Worker for the location-restricted overload. Exceptions reach the caller, and the public
        /// overload turns them into an empty result.
        /// </summary>
        private async Task<IEnumerable<int>> DoAllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
        {

            var newOrderLines = new List<OrderDetail>();
            // The sync lookup is used inside this async method.
            var dummyLocId = _locationService.GetUnknownLocationId();

            // Sort available inventories by allocation sequence and create dates in ascending order, grouped by item
            var itemInventoriesMap = await _db.OrderDetails.AsNoTracking().Where(od =>
                lineIds.Contains(od.Id) && od.Status==0 && (od.PickLocationId == null || od.PickLocationId == dummyLocId))
                .OrderBy(od => od.OrderHeader.Sequence)
                .ThenBy(od => od.OrderHeader.CreateDateTime).ThenBy(od => od.Sequence)
                .GroupBy(od => od.ItemMasterId).Select(g => new { ItemMasterId = g.Key, LineIds = g.Select(od => od.Id) })
                .ToListAsync();
            var unknowns = new List<int>();
            var rtn = new List<int>();

            foreach(var kvp in itemInventoriesMap)
            {
                // Stock limited to locIds. Quantity values on this list are reduced in memory as
                // lines take stock.
                var inventories = (await GetAvailableInventoriesAsync(kvp.ItemMasterId, locIds)).Where(i => i.Quantity > 0).ToList();
                
                foreach(var orderLineId in kvp.LineIds)
                {
                    // With no usable stock the line is marked unknown without being loaded.
                    if (inventories == null || inventories.Count < 1)
                    {
                        unknowns.Add(orderLineId);
                        continue;
                    }

                    // Iteratively allocate min needed quantity in shortest possible locations, until order line quantity met
                    var l = await _db.OrderDetails.Include(od => od.OrderHeader).FirstOrDefaultAsync(l => l.Id == orderLineId);
                    // A line deleted since the query is marked unknown. The ExecuteUpdate on a
                    // missing row just matches nothing.
                    if (l == null)
                    {
                        unknowns.Add(orderLineId);
                        continue;
                    }

                    var availQty = l.Quantity;

                    var allocationSequence = new List<AvailableInventory>();
                    // With LIFO, newer stock in the same allocation sequence is taken first.
                    // Otherwise older stock goes first. Pick-last stock is not excluded in either
                    // case.
                    if (l.OrderHeader.UseLIFO)
                    {
                        allocationSequence = inventories.Where(i => i.Quantity > 0)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenByDescending(i => i.CreateDateTime).ToList();
                    }
                    else
                    {
                        // Find inventories with available quantity, and one big enough to cover amount to allocate 
                        allocationSequence = inventories.Where(i => i.Quantity > 0)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenBy(i => i.CreateDateTime).ToList();
                    }

                    // First try to split inventories 
                    foreach (var inv in allocationSequence)
                    {
                        try
                        {
                            if (inv.Quantity <= 0)
                                continue;

                            if (availQty <= 0)
                                break;

                            // Whole fit: only an empty or unknown location is replaced.
                            if (availQty <= inv.Quantity)
                            {
                                // Just update the existing order line
                                // If this is the first location, set it as the pick location, otherwise leave it as is
                                if (l.PickLocationId == null || l.PickLocationId == dummyLocId)
                                    l.PickLocationId = inv.LocationId;
                                // In-memory reservation for the following lines of this item.
                                inv.Quantity -= availQty;
                                break;
                            }
                            else
                            {
                                // Try allocating over multiple locations
                                // Update the existing order line
                                l.Quantity = inv.Quantity;
                                // Split, for example line 10 against stock 6 gives line 6 here and
                                // a new line of 4. The location is always overwritten in this
                                // branch.
                                l.PickLocationId = inv.LocationId;
                                availQty -= inv.Quantity;
                                inv.Quantity = 0;

                                // Add a new order line for the remaining quantity
                                var newOrderLine = new OrderDetail
                                {
                                    LineNumber = l.LineNumber,
                                    Notes = l.Notes,
                                    Quantity = availQty,
                                    Sequence = l.Sequence,
                                    OrderHeaderId = l.OrderHeaderId,
                                    ItemMasterId = l.ItemMasterId,
                                    DeviceId = l.DeviceId,
                                    OrderDetailPicks = new List<OrderDetailPick>(),
                                    HostId = l.HostId,
                                    LineValue = l.LineValue,
                                    PresentationPriority = l.PresentationPriority,
                                    Color = l.Color,
                                    BundleNumber = l.BundleNumber
                                };

                                _db.OrderDetails.Add(newOrderLine);
                                // Saves now so the new line has an Id for the recursive pass.
                                await _db.SaveChangesAsync();

                                // Add the new line to a list to allocate later
                                newOrderLines.Add(newOrderLine);
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing location is logged and ends the whole call.
                            _logger.LogError(ex, "Allocation Error");
                            throw;
                        }
                    }

                    // Saves the whole-fit location change, which otherwise exists only in the
                    // tracker.
                    await _db.SaveChangesAsync();

                    // The list is replaced with database values, which drops in-memory
                    // reservations before the next line of this item.
                    inventories = (await GetAvailableInventoriesAsync(kvp.ItemMasterId, locIds)).Where(i => i.Quantity > 0).ToList();

                    // Mark the line as unknown
                    if (l.PickLocationId == null || l.PickLocationId == dummyLocId)
                        unknowns.Add(l.Id);
                    rtn.Add(l.Id);
                }
            }

            // Covers lines with no stock, lines that could not be found, and lines no location
            // could take.
            if (unknowns.Count > 0)
            {
                await _db.OrderDetails
                    .Where(od => unknowns.Contains(od.Id))
                    .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, od => dummyLocId))
                    .ConfigureAwait(false);
            }

            if (newOrderLines.Any())
            {
                var newLineIds = newOrderLines.Select(od => od.Id).ToList();
                // Remainders are allocated against the same locIds. Recursion stops when a pass
                // makes no split.
                rtn.AddRange(await DoAllocateOrderLinesAsync(newLineIds, locIds));
            }
            return rtn;
        }
    }
}
