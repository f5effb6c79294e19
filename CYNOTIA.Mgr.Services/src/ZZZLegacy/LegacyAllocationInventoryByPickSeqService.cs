/*
 * Allocates stock to order lines by giving each line a pick location when it has none or sits at
 * the unknown location. Lines are read in order of their header's sequence, then the header's
 * creation time, then line sequence, and are handled item by item. Each line takes the first stock
 * record in allocation-sequence order, and the header's LIFO flag sets the tie-break. When one
 * record cannot cover a line, the line is cut to that record's quantity and the remainder becomes
 * a new order line for a recursive pass. Lines that still have no stock are set to the unknown
 * location in one bulk update.
 */
using LinqKit;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Allocation.Models;
using CYNOTIA.Mgr.Services.AppSetting;

namespace CYNOTIA.Mgr.Services.ZZZLegacy
{
    /// <summary>
    /// Marked obsolete; it works through the context, logger and location service held by the base
    /// class, and through the base class's stock lookup methods.
    /// </summary>
    [Obsolete]
    public class LegacyAllocationInventoryByPickSeqService : LegacyAllocationServiceBase, ILegacyAllocationService
    {
        /// <summary>
        /// Every dependency goes straight to the base class, and the methods below reach it through
        /// the _db, _logger and _locationService fields.
        /// </summary>
        public LegacyAllocationInventoryByPickSeqService(ILogger<LegacyAllocationServiceBase> logger, ManagerContext db, IAppSettingsService appSettingsService, ILegacyLocationService locationService)
             : base(logger, db, appSettingsService, locationService)
        { }

        /// <summary>
        /// Returns the ids of the lines it handled, plus the ids from recursive passes over
        /// split-off lines. On any exception it logs and returns an empty list, but changes already
        /// saved by earlier SaveChanges calls stay in the database.
        /// </summary>
        public override IEnumerable<int> AllocateOrderLines(IEnumerable<int> lineIds)
        {
            try
            {
                var allocatedOrderLines = new List<int>();
                // The unknown location id is used in two ways: as a filter, so lines parked there
                // are tried again, and as the value written back to lines that still find no
                // stock.
                int unknownId = _locationService.GetUnknownLocationId();
                // Only ids and item ids are read here, and each line is loaded again, tracked,
                // inside the loop so its edits can be saved. The filter drops any id in lineIds
                // that already has a real location.
                var relevantOrderLines = _db.OrderDetails.Where(od => lineIds.Contains(od.Id)
                    && (od.PickLocationId == null || od.PickLocationId == unknownId))
                    .OrderBy(od => od.OrderHeader.Sequence)
                    .ThenBy(od => od.OrderHeader.CreateDateTime)
                    .ThenBy(od => od.Sequence)
                    .Select(od => new { od.Id, od.ItemMasterId })
                    .ToList();

                // Grouping by item keeps the read order within each group, so within an item the
                // earlier orders draw on stock first.
                var relevantOrderLinesByItemMasterId = relevantOrderLines.GroupBy(od => od.ItemMasterId)
                    .ToDictionary(g => g.Key, g => g.Select(od => od.Id).ToList());

                // Ids of new lines created by splits, which go to a recursive call at the end.
                var unallocatedOrderLines = new List<int>();
                // Lines that end with no real location. It is a set, so a line added twice is
                // updated once.
                var remainingUnknownOrderLineIds = new HashSet<int>();
                // Iterate over the results and allocate the inventory
                foreach (var line in relevantOrderLinesByItemMasterId)
                {
                    foreach (var orderLineId in line.Value)
                    {
                        // First throws if the line no longer exists, and that exception reaches
                        // the outer catch, which returns an empty result.
                        var orderLine = _db.OrderDetails.Include(od => od.OrderHeader).First(l => l.Id == orderLineId);
                        // Remaining quantity starts as the full line quantity and shrinks only in
                        // the split branch.
                        int remainingQuantity = orderLine.Quantity;

                        // Get the pick-sequenced inventory for the current ItemMasterId
                        List<AvailableInventory> availableInventories = new List<AvailableInventory>();
                        // The header's UseLIFO flag only reverses the pick-sequence tie-break,
                        // while AllocationSequence always sorts first and ascending. For example,
                        // two records with equal AllocationSequence at pick sequences 3 and 7 are
                        // tried as 7 then 3 under LIFO, and 3 then 7 otherwise.
                        if (orderLine.OrderHeader.UseLIFO)
                        {
                            availableInventories = GetAllAvailableInventories(new(orderLine.ItemMasterId)).Where(i => i.Quantity > 0)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenByDescending(i => i.Location.PickSequence) // LIFO
                            .ToList();
                        }
                        else
                        {
                            availableInventories = GetAllAvailableInventories(new(orderLine.ItemMasterId)).Where(i => i.Quantity > 0)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenBy(i => i.Location.PickSequence) // FIFO
                            .ToList();
                        }

                        // Iterate over the available inventory and allocate it
                        foreach (var inventory in availableInventories)
                        {
                            try
                            {
                                if (inventory.Quantity <= 0)
                                {
                                    continue;
                                }
                                if (remainingQuantity <= 0)
                                {
                                    break;
                                }
                                // An exact match counts as enough: a line of 5 against a record of
                                // 5 takes that location and leaves the record at 0, with no split.
                                if (remainingQuantity <= inventory.Quantity)
                                {
                                    // Inventory is sufficient for the order line
                                    if(orderLine.PickLocationId is null || orderLine.PickLocationId == unknownId)
                                    {
                                        orderLine.PickLocationId = inventory.LocationId;
                                    }
                                    // The decrement changes only the in-memory stock object, and
                                    // the stock list is fetched again for the next line.
                                    inventory.Quantity -= remainingQuantity;
                                    break;
                                }
                                else
                                {
                                    // Inventory is not sufficient; adjust order line and split off the remainder
                                    orderLine.Quantity = inventory.Quantity;
                                    // Worked case: a line of 10 against a first record of 4
                                    // becomes a line of 4 at that record's location, and a new
                                    // line of 6 is created below. A line is split at most once per
                                    // pass, because the loop breaks afterwards.
                                    orderLine.PickLocationId = inventory.LocationId; 
                                    remainingQuantity -= inventory.Quantity;
                                    inventory.Quantity = 0;

                                    // create new orderLine
                                    var newOrderLine = new OrderDetail
                                    {
                                        LineNumber = orderLine.LineNumber,
                                        LineValue = orderLine.LineValue,
                                        Notes = orderLine.Notes,
                                        Quantity = remainingQuantity,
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
                                    // The new line is saved at once so its Id can be recorded. It
                                    // has no PickLocationId, so the filter in the recursive call
                                    // selects it.
                                    _db.OrderDetails.Add(newOrderLine);
                                    _db.SaveChanges();
                                    unallocatedOrderLines.Add(newOrderLine.Id);

                                    // The remainder is left to the recursive pass; the loop does
                                    // not go on to the next stock record for it.
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one stock record is logged and ends the whole call,
                                // so a split is never left half done.
                                _logger.LogError(ex, "Allocation Error");
                                // Stop the allocation if it fails
                                throw;
                            }
                        }
                        // Saves the line's new location and, after a split, its reduced quantity.
                        _db.SaveChanges();
                        // This is true only when no record had stock, because both allocation
                        // branches set a real location.
                        if (orderLine.PickLocationId is null || orderLine.PickLocationId == unknownId)
                        {
                            remainingUnknownOrderLineIds.Add(orderLine.Id);
                        }
                        // The id is added whether or not stock was found, so the result lists
                        // lines that were processed, not lines that were placed.
                        allocatedOrderLines.Add(orderLineId);
                    }
                }

                // A single bulk UPDATE sets these lines to the unknown id in the database. It runs
                // outside change tracking, so the tracked entities keep their old value.
                if (remainingUnknownOrderLineIds.Any())
                {
                    _db.OrderDetails.Where(od => remainingUnknownOrderLineIds.Contains(od.Id))
                        .ExecuteUpdate(x => x.SetProperty(od => od.PickLocationId, od => unknownId));
                }

                if (unallocatedOrderLines.Any())
                {
                    // The recursive pass gets only the split-off ids. If it splits again it
                    // recurses again, and its result, which is empty on failure, is appended.
                    var ii = AllocateOrderLines(unallocatedOrderLines);
                    allocatedOrderLines.AddRange(ii);
                }

                return allocatedOrderLines;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Allocation Error");
                return Array.Empty<int>();
            }
        }

        /// <summary>
        /// Async form of the method above, with the same steps and the same empty result on
        /// failure.
        /// </summary>
        public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds)
        {
            try
            {
                var allocatedOrderLines = new List<int>();
                // ConfigureAwait(false) is used on each await in this method, so continuations do
                // not return to the caller's context.
                int unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
                var relevantOrderLines = await _db.OrderDetails.Where(od => lineIds.Contains(od.Id)
                    && (od.PickLocationId == null || od.PickLocationId == unknownId))
                    .OrderBy(od => od.OrderHeader.Sequence)
                    .ThenBy(od => od.OrderHeader.CreateDateTime)
                    .ThenBy(od => od.Sequence)
                    .Select(od => new { od.Id, od.ItemMasterId })
                    .ToListAsync().ConfigureAwait(false);

                var relevantOrderLinesByItemMasterId = relevantOrderLines.GroupBy(od => od.ItemMasterId)
                    .ToDictionary(g => g.Key, g => g.Select(od => od.Id).ToList());

                var unallocatedOrderLines = new List<int>();
                var remainingUnknownOrderLineIds = new HashSet<int>();
                // Iterate over the results and allocate the inventory
                foreach (var line in relevantOrderLinesByItemMasterId)
                {
                    foreach (var orderLineId in line.Value)
                    {
                        // Unlike the sync form, a line that no longer exists is skipped and left
                        // out of the result.
                        var orderLine = await _db.OrderDetails.Include(od => od.OrderHeader).FirstOrDefaultAsync(l => l.Id == orderLineId).ConfigureAwait(false);
                        if (orderLine == null)
                        {
                            continue;
                        }
                        int remainingQuantity = orderLine.Quantity;

                        // Get the pick-sequenced inventory for the current ItemMasterId
                        List<AvailableInventory> availableInventories = new List<AvailableInventory>();
                        if (orderLine.OrderHeader.UseLIFO)
                        {
                            // Stock is fetched again for each line, and the LIFO flag reverses
                            // only the pick-sequence tie-break, as in the sync form.
                            availableInventories = (await GetAllAvailableInventoriesAsync(new(orderLine.ItemMasterId)).ConfigureAwait(false)).Where(i => i.Quantity > 0)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenByDescending(i => i.Location.PickSequence) // LIFO
                            .ToList();
                        }
                        else
                        {
                            availableInventories = (await GetAllAvailableInventoriesAsync(new(orderLine.ItemMasterId)).ConfigureAwait(false)).Where(i => i.Quantity > 0)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenBy(i => i.Location.PickSequence) // FIFO
                            .ToList();
                        }

                        // Iterate over the available inventory and allocate it
                        foreach (var inventory in availableInventories)
                        {
                            try
                            {
                                if (inventory.Quantity <= 0)
                                {
                                    continue;
                                }
                                if (remainingQuantity <= 0)
                                {
                                    break;
                                }
                                if (remainingQuantity <= inventory.Quantity)
                                {
                                    // Inventory is sufficient for the order line
                                    if (orderLine.PickLocationId is null || orderLine.PickLocationId == unknownId)
                                    {
                                        orderLine.PickLocationId = inventory.LocationId;
                                    }
                                    inventory.Quantity -= remainingQuantity;
                                    break;
                                }
                                else
                                {
                                    // Inventory is not sufficient; adjust order line and split off the remainder
                                    orderLine.Quantity = inventory.Quantity;
                                    // The split sets the location without checking it, because the
                                    // filter only let in lines with no location or the unknown
                                    // one.
                                    orderLine.PickLocationId = inventory.LocationId;
                                    remainingQuantity -= inventory.Quantity;
                                    inventory.Quantity = 0;

                                    // create new orderLine
                                    var newOrderLine = new OrderDetail
                                    {
                                        LineNumber = orderLine.LineNumber,
                                        LineValue = orderLine.LineValue,
                                        Notes = orderLine.Notes,
                                        Quantity = remainingQuantity,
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
                                    // The line is saved before its id is recorded, so the
                                    // recursive call receives a stored key.
                                    await _db.SaveChangesAsync().ConfigureAwait(false);
                                    unallocatedOrderLines.Add(newOrderLine.Id);

                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Allocation Error");
                                // Stop the allocation if it fails
                                throw;
                            }
                        }
                        await _db.SaveChangesAsync().ConfigureAwait(false);
                        // This is reached with no real location only when none of the item's stock
                        // records had quantity.
                        if (orderLine.PickLocationId is null || orderLine.PickLocationId == unknownId)
                        {
                            remainingUnknownOrderLineIds.Add(orderLine.Id);
                        }
                        allocatedOrderLines.Add(orderLineId);
                    }
                }

                if (remainingUnknownOrderLineIds.Any())
                {
                    // Bulk update in the database; tracked entities in this context are not
                    // refreshed by it.
                    await _db.OrderDetails.Where(od => remainingUnknownOrderLineIds.Contains(od.Id))
                        .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, od => unknownId)).ConfigureAwait(false);
                }

                if (unallocatedOrderLines.Any())
                {
                    // Recursion ends when a pass makes no split, and the returned ids, empty on
                    // failure, are appended.
                    var ii = await AllocateOrderLinesAsync(unallocatedOrderLines).ConfigureAwait(false);
                    allocatedOrderLines.AddRange(ii);
                }

                return allocatedOrderLines;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Allocation Error");
                return Array.Empty<int>();
            }
        }

        /// <summary>
        /// Passes the location ids to the private worker, and logs any exception and returns an
        /// empty result in its place.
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
        /// Returns the Ids of the lines it ran, with those of the split-off lines from the recursive
        /// passes.
        /// </summary>
        private async Task<IEnumerable<int>> DoAllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
        {
            // Used both to select lines for retry and as the value written to lines left without
            // stock.
            var dummyLocId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
            // This query is untracked because only ids are needed. It also requires Status == 0,
            // so a line with any other status is skipped even if it has no location.
            var relevantOrderLines = await _db.OrderDetails.AsNoTracking().Where(od => lineIds.Contains(od.Id)
                && od.Status == 0
                && (od.PickLocationId == null || od.PickLocationId == dummyLocId))
                .OrderBy(od => od.OrderHeader.Sequence)
                .ThenBy(od => od.OrderHeader.CreateDateTime)
                .ThenBy(od => od.Sequence)
                .Select(od => new { od.Id, od.ItemMasterId })
                .ToListAsync().ConfigureAwait(false);

            // Produces one entry per item with that item's line ids, keeping the query's order
            // inside each entry.
            var relevantOrderLinesByItemMasterId = relevantOrderLines.GroupBy(od => od.ItemMasterId)
                .Select(od => new { ItemMasterId = od.Key, LineIds = od.Select(a => a.Id) }).ToArray();

            // Holds the new split-off entities; their Ids are read when the recursive pass starts.
            var relevantOrderLines2 = new List<OrderDetail>();
            // Lines to park at the unknown location: those of an item with no stock left, those no
            // longer found, and those that end with no location.
            var unknowns = new List<int>();
            var allocatedOrderLines = new List<int>();
            foreach (var group in relevantOrderLinesByItemMasterId)
            {
                // Get the available inventory for the current ItemMasterId
                var availableInventories = await GetAvailableInventoriesAsync(group.ItemMasterId, locIds);
                // This is the working list that every line in the group reads from until the next
                // refresh.
                var orderLineInventories = availableInventories.Where(i => i.Quantity > 0).ToList();

                foreach (var lineId in group.LineIds)
                {
                    // Once the item has no stock with quantity, each remaining line in the group
                    // is marked unknown without being loaded, and it is not added to the result.
                    if (orderLineInventories == null || orderLineInventories.Count < 1)
                    {
                        unknowns.Add(lineId);
                        continue;
                    }

                    // The line is loaded tracked, with its header, so UseLIFO can be read and the
                    // edits saved.
                    var orderLine = await _db.OrderDetails.Include(od => od.OrderHeader).FirstOrDefaultAsync(l => l.Id == lineId);
                    if (orderLine == null)
                    {
                        unknowns.Add(lineId);
                        continue;
                    }
                    int remainingQuantity = orderLine.Quantity;

                    // Order the inventory for the current order line
                    List<AvailableInventory> newOrderLineInventories = new List<AvailableInventory>();
                    // Here the tie-break after AllocationSequence is the stock record's
                    // CreateDateTime, not pick sequence: newest first under LIFO, oldest first
                    // otherwise.
                    if (orderLine.OrderHeader.UseLIFO)
                    {
                        newOrderLineInventories = orderLineInventories.Where(i => i.Quantity > 0)
                        .OrderBy(i => i.AllocationSequence)
                        .ThenByDescending(i => i.CreateDateTime) // LIFO
                        .ToList();
                    }
                    else
                    {
                        newOrderLineInventories = orderLineInventories.Where(i => i.Quantity > 0)
                        .OrderBy(i => i.AllocationSequence)
                        .ThenBy(i => i.CreateDateTime) // FIFO
                        .ToList();
                    }

                    // Iterate over the available inventory and allocate it
                    foreach (var inventory in newOrderLineInventories)
                    {
                        try
                        {
                            if (inventory.Quantity <= 0)
                            {
                                continue;
                            }
                            if (remainingQuantity <= 0)
                            {
                                break;
                            }
                            // Worked case: a line of 6 against records of 4 and 9 takes the first
                            // record under this order. With 4 first, the line splits into 4 at
                            // that location and a new line of 2.
                            if (remainingQuantity <= inventory.Quantity)
                            {
                                // Inventory is sufficient for the order line
                                if(orderLine.PickLocationId is null || orderLine.PickLocationId == dummyLocId)
                                {
                                    orderLine.PickLocationId = inventory.LocationId;
                                }
                                inventory.Quantity -= remainingQuantity;
                                break;
                            }
                            else
                            {
                                // Inventory is not sufficient; adjust order line and split off the remainder
                                orderLine.Quantity = inventory.Quantity;
                                // Set without checking, since the filter admitted only lines with
                                // no location or the dummy one.
                                orderLine.PickLocationId = inventory.LocationId;
                                remainingQuantity -= inventory.Quantity;
                                inventory.Quantity = 0;
                                // create new orderLine
                                var newOrderLine = new OrderDetail
                                {
                                    LineNumber = orderLine.LineNumber,
                                    Notes = orderLine.Notes,
                                    Quantity = remainingQuantity,
                                    Sequence = orderLine.Sequence,
                                    OrderHeaderId = orderLine.OrderHeaderId,
                                    ItemMasterId = orderLine.ItemMasterId,
                                    DeviceId = orderLine.DeviceId,
                                    OrderDetailPicks = new List<OrderDetailPick>(),
                                    HostId = orderLine.HostId,
                                    LineValue = orderLine.LineValue,
                                    PresentationPriority = orderLine.PresentationPriority,
                                    Color = orderLine.Color,
                                    BundleNumber = orderLine.BundleNumber
                                };
                                _db.OrderDetails.Add(newOrderLine);
                                // The new line is saved at once, and the entity itself is kept so
                                // its key can be read for the recursion.
                                await _db.SaveChangesAsync();
                                relevantOrderLines2.Add(newOrderLine);

                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Allocation Error");
                            // Stop the allocation if it fails
                            throw;
                        }
                    }
                    // Saves this line's changes before the stock is read again below.
                    await _db.SaveChangesAsync();
                    // Replaces the working list, so the in-memory decrement above lasts only until
                    // this read.
                    availableInventories = await GetAvailableInventoriesAsync(group.ItemMasterId, locIds);
                    orderLineInventories = availableInventories.Where(i => i.Quantity > 0).ToList();
                    // Still unplaced only when every record in the working list was skipped.
                    if (orderLine.PickLocationId is null || orderLine.PickLocationId == dummyLocId)
                    {
                        unknowns.Add(orderLine.Id);
                    }
                    // Lines that reach this point are in the result whether or not they were
                    // placed.
                    allocatedOrderLines.Add(lineId);
                }
            }

            if (unknowns.Count > 0)
            {
                // One bulk UPDATE for every collected id; an id whose row no longer exists matches
                // nothing.
                await _db.OrderDetails.Where(od => unknowns.Contains(od.Id))
                    .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, od => dummyLocId)).ConfigureAwait(false);
            }

            if (relevantOrderLines2.Any())
            {
                // The Ids are read after the earlier saves, so each new line has its stored key
                // here.
                var ids2 = relevantOrderLines2.Select(od => od.Id).ToList();
                // Split-off lines are allocated recursively against the same locations. The result
                // is appended, and each pass recurses only when it made a split.
                allocatedOrderLines.AddRange(await DoAllocateOrderLinesAsync(ids2, locIds));
            }
            // Lines skipped for lack of stock, or because they were no longer found, are missing
            // from this list even though they were set to the unknown location.
            return allocatedOrderLines;
        }
    }
}
