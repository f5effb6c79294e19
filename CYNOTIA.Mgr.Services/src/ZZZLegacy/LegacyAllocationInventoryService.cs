/*
 * Assigns pick locations to order lines from available inventory records, and splits a line when
 * one record cannot cover its quantity. Each entry point loads the requested lines that have no
 * pick location or sit at the unknown location. It orders them by order header sequence, header
 * creation time and line sequence, groups them by item, and walks each line against that item's
 * inventory sorted by allocation sequence, then by creation time, newest first when the header
 * asks for LIFO. A split keeps the covered part on the original line and saves a new line with the
 * remainder, which is fed back into the same method recursively. Lines still without a location
 * are bulk-set to the unknown location, and the ids of the lines worked on are returned, including
 * those from recursive passes.
 */
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Allocation.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy
{
    /// <summary>
    /// Marked obsolete. The context, logger and location service used below come from
    /// LegacyAllocationServiceBase through the constructor.
    /// </summary>
    [Obsolete]
    public class LegacyAllocationInventoryService : LegacyAllocationServiceBase, ILegacyAllocationService
    {
        public LegacyAllocationInventoryService(ILogger<LegacyAllocationServiceBase> logger, ManagerContext db, IAppSettingsService appSettingsService, ILegacyLocationService locationService) : base(logger, db, appSettingsService, locationService)
        {
        }

        /// <summary>
        /// Synchronous entry point. Any exception is logged and turns the whole result into an
        /// empty list. That includes one rethrown from the inner loop, or the one First throws when
        /// a requested line disappears between the two queries. Lines and splits saved before the
        /// failure stay in the database.
        /// </summary>
        public override IEnumerable<int> AllocateOrderLines(IEnumerable<int> lineIds)
        {
            try
            {
                // Holds the ids of lines processed in this pass, followed by ids from recursive
                // passes. Lines filtered out by the query never appear.
                var ret = new List<int>(); // return lines ran
                // Lines parked at this location count as unallocated, so they are selected again
                // and can be reallocated.
                var unknownId = _locationService.GetUnknownLocationId();
                // Only Id and ItemMasterId are fetched and the ordering runs in the database.
                // GroupBy in memory keeps that order for the ids inside each item group, so within
                // one item earlier orders claim stock first.
                var groupedLines = _db.OrderDetails
                    .Where(od => lineIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocationId == unknownId))
                    .OrderBy(od => od.OrderHeader.Sequence)
                    .ThenBy(od => od.OrderHeader.CreateDateTime)
                    .ThenBy(od => od.Sequence)
                    .Select(od => new {od.Id, od.ItemMasterId})
                    .ToList()
                    .GroupBy(od => od.ItemMasterId)
                    .ToDictionary(g => g.Key, g => g.Select(od => od.Id).ToList());
                // Ids of remainder lines created by splits; a recursive call allocates them after
                // this pass.
                var newLines = new List<int>();
                // A set, so each leftover line is written once by the final bulk update.
                var remainingUnknownOrderLineIds = new HashSet<int>();
                foreach (var kvp in groupedLines)
                {
                    foreach (var orderLineId in kvp.Value)
                    {
                        // Loaded tracked, with its header for the UseLIFO flag, so changes to
                        // Quantity and PickLocationId are written by the SaveChanges calls below.
                        var line = _db.OrderDetails.Include(od => od.OrderHeader).First(l => l.Id == orderLineId);
                        var remainingQty = line.Quantity;
                        List<AvailableInventory> allInventory = [];
                        // Both branches drop empty records and sort by AllocationSequence first.
                        // Only the CreateDateTime tie-break flips: newest first for LIFO, oldest
                        // first otherwise. The list is fetched again for every line.
                        if (line.OrderHeader.UseLIFO)
                        {
                            allInventory = GetAllAvailableInventories(new ItemMasterCacheItem(line.ItemMasterId))
                                .Where(i => i.Quantity > 0)
                                .OrderBy(i => i.AllocationSequence)
                                .ThenByDescending(i => i.CreateDateTime)
                                .ToList();
                        }
                        else
                        {
                            allInventory = GetAllAvailableInventories(new ItemMasterCacheItem(line.ItemMasterId))
                                .Where(i => i.Quantity > 0)
                                .OrderBy(i => i.AllocationSequence)
                                .ThenBy(i => i.CreateDateTime)
                                .ToList();
                        }

                        // Each line uses at most one inventory record per pass, because both full
                        // coverage and a split end the loop. Example: a line for 10 against a
                        // first record of 4 becomes 4 at that record's location, and a new line
                        // for 6 is created and allocated in the recursive pass.
                        foreach (var inv in allInventory)
                        {
                            try
                            {
                                if (inv.Quantity <= 0) continue;
                                // A line whose quantity is zero or negative leaves here without a
                                // location and is later set to the unknown location.
                                if (remainingQty <= 0) break;

                                // Equality counts as full coverage: a line of 5 against a record
                                // of 5 takes the location and drops the record to 0 without a
                                // split.
                                if (remainingQty <= inv.Quantity)
                                {
                                    // stock in current record can cover entire remaining quantity
                                    if (line.PickLocationId == null || line.PickLocationId == unknownId) line.PickLocationId = inv.LocationId; // assign to current location if it's Unknown pick location
                                    inv.Quantity -= remainingQty; // update inventory qty
                                    remainingQty = 0;
                                    break; // go to next order lineId
                                }

                                // stock in current record is not enough to cover remaining quantity - need to split
                                line.Quantity = inv.Quantity;
                                // Partial coverage pins the shrunken line to this record's
                                // location, overwriting an unknown location.
                                line.PickLocationId = inv.LocationId;
                                // The shortfall becomes the new line's quantity, e.g. 10 - 4 = 6.
                                remainingQty -= inv.Quantity;
                                inv.Quantity = 0;
                                // Copies the original's identifying and display fields but leaves
                                // PickLocationId unset, so the recursive call's unallocated filter
                                // can select the new line.
                                var newLine = new OrderDetail
                                {
                                    LineNumber = line.LineNumber,
                                    LineValue = line.LineValue,
                                    Notes = line.Notes,
                                    Quantity = remainingQty,
                                    Sequence = line.Sequence,
                                    OrderHeaderId = line.OrderHeaderId,
                                    ItemMasterId = line.ItemMasterId,
                                    DeviceId = line.DeviceId,
                                    OrderDetailPicks = [],
                                    HostId = line.HostId,
                                    PresentationPriority = line.PresentationPriority,
                                    Color = line.Color,
                                    BundleNumber = line.BundleNumber
                                };
                                _db.OrderDetails.Add(newLine);
                                // Saving here gives the new line an Id to queue. It also writes
                                // the original line's reduced quantity and location.
                                _db.SaveChanges();
                                newLines.Add(newLine.Id);
                                break; // go to next order lineId
                            }
                            catch (Exception err)
                            {
                                // Logged and rethrown, so the outer handler logs the same
                                // exception again and returns an empty list.
                                _logger.LogError(err, "Allocation Error");
                                throw;
                            }
                        }

                        // Persists the location assigned in the full-coverage case.
                        _db.SaveChanges();
                        // Lines still without a location are collected for the bulk update,
                        // because no record had stock or the quantity was not positive.
                        if (line.PickLocationId == null || line.PickLocationId == unknownId)
                        {
                            remainingUnknownOrderLineIds.Add(line.Id);
                        }

                        // Every loaded line is reported, whether or not it got a location.
                        ret.Add(orderLineId);
                    }
                }
                // ExecuteUpdate issues a single UPDATE outside the change tracker, so tracked line
                // objects keep their old PickLocationId in memory. Null locations become the
                // unknown id here.
                if (remainingUnknownOrderLineIds.Any())
                {
                    _db.OrderDetails
                        .Where(od => remainingUnknownOrderLineIds.Contains(od.Id))
                        .ExecuteUpdate(x => x.SetProperty(od => od.PickLocationId, od => unknownId));
                }
                if (newLines.Any())
                {
                    // If the recursive pass fails, it logs and returns an empty list, so this pass
                    // still returns its own ids.
                    var newLinesRan = AllocateOrderLines(newLines);
                    ret.AddRange(newLinesRan);
                }

                return ret;
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Allocation Error");
                return [];
            }
        }

        /// <summary>
        /// Asynchronous counterpart of AllocateOrderLines with the same ordering, splitting and
        /// final update. A line missing at load time is skipped rather than failing the whole call.
        /// </summary>
        public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds)
        {
            try
            {
                var ret = new List<int>(); // return lines ran
                var unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
                var groupedLines = (await _db.OrderDetails
                    .Where(od => lineIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocationId == unknownId))
                    .OrderBy(od => od.OrderHeader.Sequence)
                    .ThenBy(od => od.OrderHeader.CreateDateTime)
                    .ThenBy(od => od.Sequence)
                    .Select(od => new {od.Id, od.ItemMasterId})
                    .ToListAsync()
                    .ConfigureAwait(false))
                    .GroupBy(od => od.ItemMasterId)
                    .ToDictionary(g => g.Key, g => g.Select(od => od.Id).ToList());
                var newLines = new List<int>();
                var remainingUnknownOrderLineIds = new HashSet<int>();
                foreach (var kvp in groupedLines)
                {
                    foreach (var orderLineId in kvp.Value)
                    {
                        // A line deleted after the first query is skipped and left out of the
                        // result.
                        var line = await _db.OrderDetails.Include(od => od.OrderHeader).FirstOrDefaultAsync(l => l.Id == orderLineId).ConfigureAwait(false);
                        if (line == null) continue;
                        var remainingQty = line.Quantity;
                        List<AvailableInventory> allInventory = [];
                        if (line.OrderHeader.UseLIFO) // get first in and be sure it's also sorted with latest inbound'
                        {
                            allInventory = (await GetAllAvailableInventoriesAsync(new ItemMasterCacheItem(line.ItemMasterId), null).ConfigureAwait(false))
                                .Where(i => i.Quantity > 0)
                                .OrderBy(i => i.AllocationSequence)
                                .ThenByDescending(i => i.CreateDateTime)
                                .ToList();
                        }
                        else
                        {
                            allInventory = (await GetAllAvailableInventoriesAsync(new ItemMasterCacheItem(line.ItemMasterId), null).ConfigureAwait(false))
                                .Where(i => i.Quantity > 0)
                                .OrderBy(i => i.AllocationSequence)
                                .ThenBy(i => i.CreateDateTime)
                                .ToList();
                        }

                        foreach (var inv in allInventory)
                        {
                            try
                            {
                                if (inv.Quantity <= 0) continue;
                                if (remainingQty <= 0) break;

                                // Same rule as the synchronous path: equality means full coverage
                                // without a split.
                                if (remainingQty <= inv.Quantity)
                                {
                                    // stock in current record can cover entire remaining quantity
                                    if (line.PickLocationId == null || line.PickLocationId == unknownId) line.PickLocationId = inv.LocationId; // assign to current location if it's Unknown pick location
                                    inv.Quantity -= remainingQty; // update inventory qty
                                    remainingQty = 0;
                                    break; // go to next order lineId
                                }

                                // stock in current record is not enough to cover remaining quantity - need to split
                                line.Quantity = inv.Quantity;
                                // Partial coverage pins the shrunken line to this record's
                                // location; the shortfall moves to a new line.
                                line.PickLocationId = inv.LocationId;
                                remainingQty -= inv.Quantity;
                                inv.Quantity = 0;
                                var newLine = new OrderDetail
                                {
                                    LineNumber = line.LineNumber,
                                    LineValue = line.LineValue,
                                    Notes = line.Notes,
                                    Quantity = remainingQty,
                                    Sequence = line.Sequence,
                                    OrderHeaderId = line.OrderHeaderId,
                                    ItemMasterId = line.ItemMasterId,
                                    DeviceId = line.DeviceId,
                                    OrderDetailPicks = [],
                                    HostId = line.HostId,
                                    PresentationPriority = line.PresentationPriority,
                                    Color = line.Color,
                                    BundleNumber = line.BundleNumber
                                };
                                _db.OrderDetails.Add(newLine);
                                // Saving gives the new line its Id before it is queued, and writes
                                // the original line's new quantity and location.
                                await _db.SaveChangesAsync().ConfigureAwait(false);
                                newLines.Add(newLine.Id);
                                break; // go to next order lineId
                            }
                            catch (Exception err)
                            {
                                // Rethrown to the outer handler, which logs again and returns an
                                // empty list.
                                _logger.LogError(err, "Error processing order line modificaitons."); // this is unlikely to occur - likely means invalid product or otherwise bad code
                                throw;
                            }
                        }

                        await _db.SaveChangesAsync().ConfigureAwait(false);
                        if (line.PickLocationId == null || line.PickLocationId == unknownId) // any still pending pick gets assigned to Unknown as a catch all
                        {
                            remainingUnknownOrderLineIds.Add(line.Id);
                        }

                        ret.Add(orderLineId);
                    }
                }

                // Same single UPDATE outside the change tracker as the synchronous path.
                if (remainingUnknownOrderLineIds.Any())
                {
                    await _db.OrderDetails
                        .Where(od => remainingUnknownOrderLineIds.Contains(od.Id))
                        .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, od => unknownId))
                        .ConfigureAwait(false);
                }

                if (newLines.Any())
                {
                    // A failing recursive pass returns an empty list from its own handler, so the
                    // ids gathered here are still returned.
                    var newLinesRan = await AllocateOrderLinesAsync(newLines).ConfigureAwait(false);
                    ret.AddRange(newLinesRan);
                }

                return ret;
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Allocation Error");
                return [];
            }
        }

        /// <summary>
        /// Passes locIds through to the inventory lookup. Any exception from
        /// DoAllocateOrderLinesAsync or its recursive passes ends up here, is logged, and yields an
        /// empty list even when earlier passes saved work.
        /// </summary>
        public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
        {
            try
            {
                return await DoAllocateOrderLinesAsync(lineIds, locIds);
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Allocation Error");
                return [];
            }
        }

        /// <summary>
        /// Unlike the other variants, this only takes lines with Status 0.
        /// </summary>
        private async Task<IEnumerable<int>> DoAllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
        {
            // Holds the unknown location id, the same value the other variants call unknownId.
            var dummyLocId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

            // AsNoTracking covers only this projection query; each line is loaded tracked further
            // down. The groups become an array pairing each item id with its ordered line ids.
            var groupedLines = (await _db.OrderDetails
                .AsNoTracking()
                .Where(od => lineIds.Contains(od.Id) && od.Status == 0 && (od.PickLocationId == null || od.PickLocationId == dummyLocId))
                .OrderBy(od => od.OrderHeader.Sequence)
                .ThenBy(od => od.OrderHeader.CreateDateTime)
                .ThenBy(od => od.Sequence)
                .Select(od => new {od.Id, od.ItemMasterId})
                .ToListAsync()
                .ConfigureAwait(false))
                .GroupBy(od => od.ItemMasterId)
                .Select(od => new {ItemMasterId = od.Key, LineIds = od.Select(a => a.Id)})
                .ToArray();

            // Keeps the new entities rather than ids; their ids are read once the whole pass has
            // saved.
            var newLines = new List<OrderDetail>();
            // Each line is added at most once, because every path into it either continues or
            // reaches the end of the line's iteration.
            var unknowns = new List<int>();
            var ret = new List<int>(); // return lines ran

            foreach (var kvp in groupedLines)
            {
                // need a new availableinventory.
                // loop and get all records that fit the locationId item and get a live copy.
                var avInvs = await GetAvailableInventoriesAsync(kvp.ItemMasterId, locIds);
                var avInvInCompliance = avInvs.Where(i => i.Quantity > 0).ToList();

                foreach (var orderLineId in kvp.LineIds)
                {
                    // When the item has no stock left, its remaining lines go to unknowns without
                    // being loaded and are not added to the result.
                    if (avInvInCompliance == null || avInvInCompliance.Count < 1)
                    {
                        unknowns.Add(orderLineId);
                        continue;
                    }

                    var line = await _db.OrderDetails.Include(od => od.OrderHeader).FirstOrDefaultAsync(l => l.Id == orderLineId);
                    // A missing line also goes to unknowns; the final UPDATE simply matches no row
                    // for it.
                    if (line == null)
                    {
                        unknowns.Add(orderLineId);
                        continue;
                    }

                    var remainingQty = line.Quantity;
                    List<AvailableInventory> allInventory = [];
                    // Same ordering rule as the other variants, applied to the current per-item
                    // list.
                    if (line.OrderHeader.UseLIFO) // get first in and be sure it's also sorted with latest inbound'
                    {
                        allInventory = avInvInCompliance
                            .Where(i => i.Quantity > 0)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenByDescending(i => i.CreateDateTime)
                            .ToList();
                    }
                    else
                    {
                        allInventory = avInvInCompliance
                            .Where(i => i.Quantity > 0)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenBy(i => i.CreateDateTime)
                            .ToList();
                    }

                    foreach (var inv in allInventory)
                    {
                        try
                        {
                            if (inv.Quantity <= 0) continue;
                            if (remainingQty <= 0) break;

                            if (remainingQty <= inv.Quantity)
                            {
                                // stock in current record can cover entire remaining quantity
                                if (line.PickLocationId == null || line.PickLocationId == dummyLocId) line.PickLocationId = inv.LocationId; // assign to current location if it's Unknown pick location
                                // Decrements a record of avInvInCompliance, which is replaced by
                                // the refresh after this line.
                                inv.Quantity -= remainingQty; // update inventory qty
                                remainingQty = 0;
                                break; // go to next order lineId
                            }

                            // stock in current record is not enough to cover remaining quantity - need to split
                            line.Quantity = inv.Quantity;
                            // Partial coverage pins the shrunken line to this record's location
                            // and moves the shortfall to a new line.
                            line.PickLocationId = inv.LocationId;
                            remainingQty -= inv.Quantity;
                            inv.Quantity = 0;
                            // No Status or PickLocationId is set, so whether the recursive pass's
                            // Status 0 filter accepts the new line depends on the OrderDetail
                            // defaults.
                            var newLine = new OrderDetail
                            {
                                LineNumber = line.LineNumber,
                                Notes = line.Notes,
                                Quantity = remainingQty,
                                Sequence = line.Sequence,
                                OrderHeaderId = line.OrderHeaderId,
                                ItemMasterId = line.ItemMasterId,
                                DeviceId = line.DeviceId,
                                OrderDetailPicks = [],
                                HostId = line.HostId,
                                LineValue = line.LineValue,
                                PresentationPriority = line.PresentationPriority,
                                Color = line.Color,
                                BundleNumber = line.BundleNumber
                            };
                            _db.OrderDetails.Add(newLine);
                            // Saved immediately, writing the shrunken original and inserting the
                            // new line.
                            await _db.SaveChangesAsync();
                            newLines.Add(newLine);
                            break; // go to next order lineId
                        }
                        catch (Exception err)
                        {
                            _logger.LogError(err, "Allocation Error");
                            throw;
                        }
                    }

                    // Writes a full-coverage assignment before inventory is read again.
                    await _db.SaveChangesAsync();
                    // live var don't need to save db

                    avInvs = await GetAvailableInventoriesAsync(kvp.ItemMasterId, locIds);
                    // The refreshed list, filtered to positive stock, is what the next line of
                    // this item sees. If it comes back empty, the item's remaining lines go
                    // straight to unknowns.
                    avInvInCompliance = avInvs.Where(i => i.Quantity > 0).ToList();

                    // Lines still without a location after the loop, such as one with zero
                    // quantity, join the unknowns.
                    if (line.PickLocationId == null || line.PickLocationId == dummyLocId)
                    {
                        unknowns.Add(line.Id);
                    }

                    ret.Add(orderLineId);
                }
            }

            // A single UPDATE outside the change tracker that also turns null locations into the
            // unknown id.
            if (unknowns.Count > 0)
            {
                await _db.OrderDetails
                    .Where(od => unknowns.Contains(od.Id))
                    .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, od => dummyLocId))
                    .ConfigureAwait(false);
            }

            if (newLines.Any())
            {
                // This method has no handler of its own, so an exception in the recursive pass
                // reaches AllocateOrderLinesAsync. That caller then discards the ids gathered so
                // far and returns an empty list.
                var newlineIds = newLines.Select(od => od.Id).ToList();
                // Split lines go through this method again with the same locations, and its result
                // is appended.
                ret.AddRange(await DoAllocateOrderLinesAsync(newlineIds, locIds));
            }

            return ret;
        }
    }
}
