/*
 * Assigns pick locations to order lines from available inventory, one item master at a time, in
 * order-header sequence, header creation time and line sequence order. A line that one inventory
 * record cannot fill is cut down to that record's quantity. A new line carrying the remainder is
 * saved and then allocated by a recursive call on the new ids. Lines still without a location are
 * set to the unknown location through a bulk update. The sync entry point and the first async one
 * pick inventory by the order header's area and pick sequence, while the overload taking location
 * ids limits inventory to those locations and orders it by inventory creation time.
 */
using ErrorOr;

using LinqKit;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using System.Linq.Expressions;

using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Allocation.Models;
using CYNOTIA.Mgr.Services.AppSetting;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Allocation service whose inventory search is bounded by the order header's area or by an
/// explicit location list; the data context, logger and location service come from
/// LegacyAllocationServiceBase.
/// </summary>
[System.Obsolete]
public class LegacyAllocationInventoryByAreaAndPickSeqService : LegacyAllocationServiceBase, ILegacyAllocationService
{
    /// <summary>
    /// Passes every dependency straight to the base class, which holds the _db, _logger and
    /// _locationService used by the methods below.
    /// </summary>
    public LegacyAllocationInventoryByAreaAndPickSeqService(
    ILogger<LegacyAllocationServiceBase> logger,
    ManagerContext db,
    IAppSettingsService appSettingsService,
    ILegacyLocationService locationService)
    : base(logger, db, appSettingsService, locationService)
    {
    }

    /// <summary>
    /// Synchronous allocation pass. It returns the ids of the lines it processed, including ones
    /// that ended on the unknown location, plus the ids returned by the recursive pass over
    /// split-off lines. Lines whose header has no area are left out. Any exception, including First
    /// finding no row, is logged and turns the whole result into an empty list, even though
    /// SaveChanges calls made before the failure have already been issued.
    /// </summary>
    public override IEnumerable<int> AllocateOrderLines(IEnumerable<int> lineIds)
    {
        try
        {
            List<int> allocatedLines = [];

            // The unknown location counts the same as a null PickLocationId: in the filter here
            // and in the checks below, both mean the line still needs a location.
            int unknownId = _locationService.GetUnknownLocationId();

            // Only unallocated lines from lineIds are taken. Rows are ordered before ToList, so
            // within each item master group the ids keep header sequence, header creation time and
            // line sequence order; GroupBy then runs in memory and keeps that order inside each
            // group.
            var orderLinesGroupedByMasterFile = _db.OrderDetails
                    .Where(od => lineIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocationId == unknownId))
                    .OrderBy(od => od.OrderHeader.Sequence)
                    .ThenBy(od => od.OrderHeader.CreateDateTime)
                    .ThenBy(od => od.Sequence)
                    .Select(od => new { od.Id, od.ItemMasterId }).ToList()
                    .GroupBy(od => od.ItemMasterId)
                    .ToDictionary(g => g.Key, g => g.Select(od => od.Id).ToList());

            // Ids of the lines created by splitting partially filled lines
            List<int> newLineIds = [];
            
            // Line Ids that need to be allocated with new pick location
            HashSet<int> remainingUnknownOrderLineIds = [];

            // Loop through each item master and allocate inventory
            foreach (var itemMasterPair in orderLinesGroupedByMasterFile)
            {
                // Each line is reloaded as a tracked entity with its header, so the later
                // SaveChanges writes the PickLocationId and Quantity changes made below.
                foreach (var orderLineId in itemMasterPair.Value)
                {
                    // Allocate Inventory
                    var orderLine = _db.OrderDetails.Include(od => od.OrderHeader).First(l => l.Id == orderLineId);

                    // A header with no area gives no inventory scope, so such a line is not
                    // allocated, not marked unknown and not returned.
                    if (orderLine.OrderHeader.AreaId != null)
                    {

                        // Work off Remaining qty
                        var remainingQty = orderLine.Quantity;

                        // Get the Available inventory for the line
                        var availableInventory = new List<AvailableInventory>();

                        // Both branches sort by AllocationSequence first. UseLIFO only reverses
                        // the pick-sequence tie-break: with equal allocation sequences, pick
                        // sequence 30 is tried before 10 under LIFO and after it otherwise.
                        // Inventory is fetched again for every line.
                        if (orderLine.OrderHeader.UseLIFO)
                        {
                            availableInventory = [.. GetAllAvailableInventories(new(orderLine.ItemMasterId), orderLine.OrderHeader.AreaId)
                                                .Where(i => i.Quantity > 0)
                                                .OrderBy(i => i.AllocationSequence)
                                                .ThenByDescending(i => i.Location.PickSequence)];
                        }
                        else
                        {
                            availableInventory = [.. GetAllAvailableInventories(new(orderLine.ItemMasterId), orderLine.OrderHeader.AreaId)
                                                .Where(i => i.Quantity > 0)
                                                .OrderBy(i => i.AllocationSequence)
                                                .ThenBy(i => i.Location.PickSequence)];
                        }

                        // At most one inventory record is used per line, because each branch below
                        // ends in break. Any shortfall moves to a new line instead of a second
                        // location on this one.
                        foreach (var inventory in availableInventory)
                        {
                            try
                            {
                                if (inventory.Quantity <= 0) continue;
                                if (remainingQty <= 0) break;
                                // Whole fit: with 6 needed and 8 on hand, the line keeps its
                                // quantity, takes this location if it has none yet, and the
                                // in-memory record drops to 2.
                                if (remainingQty <= inventory.Quantity)
                                {
                                    // Update the order line - line has all needed inventory and we are done
                                    if (orderLine.PickLocationId == null || orderLine.PickLocationId == unknownId)
                                    {
                                        orderLine.PickLocationId = inventory.LocationId;
                                    }

                                    inventory.Quantity -= remainingQty;

                                    break;
                                }
                                else
                                {
                                    // the line will be partially filled
                                    orderLine.Quantity = inventory.Quantity;

                                    // Partial fit, for example 10 needed against 4 on hand: the
                                    // line has just been cut to 4 and takes this location,
                                    // remainingQty becomes 6, and the new line below carries those
                                    // 6.
                                    orderLine.PickLocationId = inventory.LocationId;

                                    remainingQty -= inventory.Quantity;

                                    // Cleared only after the subtraction above, which needs the
                                    // record's quantity before it is zeroed.
                                    inventory.Quantity = 0;

                                    // Creating New order line
                                    var newOrderLine = new OrderDetail
                                    {
                                        LineNumber = orderLine.LineNumber,
                                        LineValue = orderLine.LineValue,
                                        Notes = orderLine.Notes,
                                        Quantity = remainingQty,
                                        Sequence = orderLine.Sequence,
                                        OrderHeaderId = orderLine.OrderHeaderId,
                                        ItemMasterId = orderLine.ItemMasterId,
                                        DeviceId = orderLine.DeviceId,
                                        OrderDetailPicks = [],
                                        HostId = orderLine.HostId,
                                        PresentationPriority = orderLine.PresentationPriority,
                                        Color = orderLine.Color,
                                        BundleNumber = orderLine.BundleNumber 

                                    };

                                    // The new line copies the original's order, item and display
                                    // fields but starts with no picks and no pick location, so it
                                    // passes the recursive pass's filter. It is saved at once so
                                    // the database assigns the Id that pass needs.
                                    _db.OrderDetails.Add(newOrderLine);
                                    _db.SaveChanges();

                                    newLineIds.Add(newOrderLine.Id);

                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logged here and rethrown, so the outer catch logs the same error
                                // again and returns an empty list.
                                _logger.LogError(ex, "Allocation Error");
                                throw;
                            }
                        }

                        // Save Allocations 
                        _db.SaveChanges();

                        // Check if we failed to allocate the line
                        if (orderLine.PickLocationId == null || orderLine.PickLocationId == unknownId)
                        {
                            // Line will have to be allocated with a new pick location
                            remainingUnknownOrderLineIds.Add(orderLine.Id);
                        }

                        // Add line to allocated lines
                        allocatedLines.Add(orderLineId);
                    }
                }
            }

            // ExecuteUpdate writes straight to the database without the change tracker. It turns
            // the null locations of unfilled lines into the unknown location id in one statement;
            // lines that already hold it are rewritten with the same value.
            if (remainingUnknownOrderLineIds.Any())
            {
                _db.OrderDetails
                .Where(od => remainingUnknownOrderLineIds.Contains(od.Id))
                .ExecuteUpdate(x => x.SetProperty(od => od.PickLocationId, od => unknownId))
                ;
            }

            // Split-off lines are allocated by a recursive call that repeats the whole pass on
            // just their ids. Its result is appended, and it is empty if that call failed. Each
            // further split in that pass recurses again.
            if (newLineIds.Any())
            {
                var moreLines = AllocateOrderLines(newLineIds);
                allocatedLines.AddRange(moreLines);
            }

            return allocatedLines;
        }
        catch (Exception ex)
        {
            // Because the error is swallowed here, a pass called recursively gives its caller an
            // empty list, and the outer pass appends nothing for those lines.
            _logger.LogError(ex, "Allocation Error");
            return [];
        }
    }

    /// <summary>
    /// Async twin of AllocateOrderLines with the same ordering, split and unknown-location rules.
    /// The one difference is that a line id that no longer loads is skipped instead of throwing.
    /// </summary>
    public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds)
    {
        try
        {
            List<int> allocatedLines = [];

            int unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false); ;

            var orderLinesGroupedByMasterFile = (await _db.OrderDetails
                    .Where(od => lineIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocationId == unknownId))
                    .OrderBy(od => od.OrderHeader.Sequence)
                    .ThenBy(od => od.OrderHeader.CreateDateTime)
                    .ThenBy(od => od.Sequence)
                    .Select(od => new { od.Id, od.ItemMasterId })
                    .ToListAsync()
                    .ConfigureAwait(false))
                    .GroupBy(od => od.ItemMasterId)
                    .ToDictionary(g => g.Key, g => g.Select(od => od.Id).ToList()); ;

            // Ids of the lines created by splitting partially filled lines
            List<int> newLineIds = [];

            // Line Ids that need to be allocated with new pick location
            HashSet<int> remainingUnknownOrderLineIds = [];

            // Loop through each item master and allocate inventory
            foreach (var itemMasterPair in orderLinesGroupedByMasterFile)
            {
                foreach (var orderLineId in itemMasterPair.Value)
                {
                    // Allocate Inventory
                    var orderLine = await _db.OrderDetails.Include(od => od.OrderHeader).FirstOrDefaultAsync(l => l.Id == orderLineId).ConfigureAwait(false);

                    // A line that is not found, or whose header has no area, is skipped and left
                    // out of the result.
                    if (orderLine != null && orderLine.OrderHeader.AreaId != null)
                    {
                        // Work off Remaining qty
                        var remainingQty = orderLine.Quantity;

                        // Get the Available inventory for the line
                        var availableInventory = new List<AvailableInventory>();

                        // As in the sync pass, LIFO only flips the pick-sequence tie-break within
                        // each allocation sequence.
                        if (orderLine.OrderHeader.UseLIFO)
                        {
                            availableInventory = [.. (await GetAllAvailableInventoriesAsync(new(orderLine.ItemMasterId), orderLine.OrderHeader.AreaId).ConfigureAwait(false))
                                                .Where(i => i.Quantity > 0)
                                                .OrderBy(i => i.AllocationSequence)
                                                .ThenByDescending(i => i.Location.PickSequence)];
                        }
                        else
                        {
                            availableInventory = [.. (await GetAllAvailableInventoriesAsync(new(orderLine.ItemMasterId), orderLine.OrderHeader.AreaId).ConfigureAwait(false))
                                                .Where(i => i.Quantity > 0)
                                                .OrderBy(i => i.AllocationSequence)
                                                .ThenBy(i => i.Location.PickSequence)];
                        }

                        foreach (var inventory in availableInventory)
                        {
                            try
                            {
                                if (inventory.Quantity <= 0) continue;
                                if (remainingQty <= 0) break;
                                if (remainingQty <= inventory.Quantity)
                                {
                                    // Update the order line - line has all needed inventory and we are done
                                    if (orderLine.PickLocationId == null || orderLine.PickLocationId == unknownId)
                                    {
                                        orderLine.PickLocationId = inventory.LocationId;
                                    }

                                    inventory.Quantity -= remainingQty;

                                    break;
                                }
                                else
                                {
                                    // the line will be partially filled
                                    orderLine.Quantity = inventory.Quantity;

                                    orderLine.PickLocationId = inventory.LocationId;

                                    remainingQty -= inventory.Quantity;

                                    inventory.Quantity = 0;

                                    // Creating New order line
                                    var newOrderLine = new OrderDetail
                                    {
                                        LineNumber = orderLine.LineNumber,
                                        LineValue = orderLine.LineValue,
                                        Notes = orderLine.Notes,
                                        Quantity = remainingQty,
                                        Sequence = orderLine.Sequence,
                                        OrderHeaderId = orderLine.OrderHeaderId,
                                        ItemMasterId = orderLine.ItemMasterId,
                                        DeviceId = orderLine.DeviceId,
                                        OrderDetailPicks = [],
                                        HostId = orderLine.HostId,
                                        PresentationPriority = orderLine.PresentationPriority,
                                        Color = orderLine.Color,
                                        BundleNumber = orderLine.BundleNumber

                                    };

                                    _db.OrderDetails.Add(newOrderLine);
                                    // Saved immediately so newOrderLine.Id is set before it is
                                    // recorded for the recursive call.
                                    await _db.SaveChangesAsync().ConfigureAwait(false);

                                    newLineIds.Add(newOrderLine.Id);

                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Allocation Error");
                                throw;
                            }
                        }

                        // Save Allocations 
                        await _db.SaveChangesAsync().ConfigureAwait(false);

                        // Check if we failed to allocate the line
                        if (orderLine.PickLocationId == null || orderLine.PickLocationId == unknownId)
                        {
                            // Line will have to be allocated with a new pick location
                            remainingUnknownOrderLineIds.Add(orderLine.Id);
                        }

                        // Add line to allocated lines
                        allocatedLines.Add(orderLineId);
                    }
                }
            }

            if (remainingUnknownOrderLineIds.Any())
            {
                await _db.OrderDetails
                    .Where(od => remainingUnknownOrderLineIds.Contains(od.Id))
                    .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, od => unknownId))
                    .ConfigureAwait(false);
            }

            // The recursive result is appended after this pass's own ids, so split-off lines
            // follow the lines they came from.
            if (newLineIds.Any())
            {
                var moreLines = await AllocateOrderLinesAsync(newLineIds).ConfigureAwait(false); ;
                allocatedLines.AddRange(moreLines);
            }

            return allocatedLines;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Allocation Error");
            return [];
        }
    }

    /// <summary>
    /// Overload scoped to a list of location ids rather than the header's area. Failures in any
    /// nested pass reach this catch, are logged and yield an empty list.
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
            return [];
        }
    }

    /// <summary>
    /// Differs from the area-based passes in several ways. Only lines with Status 0 are taken.
    /// Inventory for an item master is read once from locIds and read again after every line. Ties
    /// are broken by inventory creation time. Split-off lines are gathered as entities whose ids
    /// are read after saving. Lines that find no inventory are marked unknown but not returned.
    /// </summary>
    private async Task<IEnumerable<int>> DoAllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
    {
        int dummyLocId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

        List<int> unknowns = [];

        List<int> allocatedLines = [];

        // AsNoTracking suffices because only ids and item masters are read here; the lines
        // themselves are loaded tracked further down.
        var orderLinesGroupedByMasterFile = (await _db.OrderDetails
                .AsNoTracking()
                .Where(od => lineIds.Contains(od.Id) && od.Status == 0 && (od.PickLocationId == null || od.PickLocationId == dummyLocId))
                .OrderBy(od => od.OrderHeader.Sequence)
                .ThenBy(od => od.OrderHeader.CreateDateTime)
                .ThenBy(od => od.Sequence)
                .Select(od => new { od.Id, od.ItemMasterId })
                .ToListAsync()
                .ConfigureAwait(false))
                .GroupBy(od => od.ItemMasterId)
                .Select(od => new { ItemMasterId = od.Key, LineIds = od.Select(a => { return a.Id; }) })
                .ToArray();

        List<OrderDetail> remainingLines = [];

        foreach (var masterId in orderLinesGroupedByMasterFile)
        {
            // One inventory read per item master before its lines start; the list is replaced
            // after each line below.
            var result = await GetAvailableInventoriesAsync(masterId.ItemMasterId, locIds);

            List<AvailableInventory>? availableInventory = result.Where(i => i.Quantity > 0).ToList();

            foreach (int lineId in masterId.LineIds)
            {
                int orderLineId = lineId;

                // With nothing left on hand, the line is not even loaded: it goes straight to the
                // unknown list and is left out of allocatedLines.
                if (availableInventory == null || availableInventory.Count < 1)
                {
                    unknowns.Add(orderLineId);
                    continue;
                }

                // Get the order line
                var orderLine = await _db.OrderDetails.Include(od => od.OrderHeader).FirstOrDefaultAsync(l => l.Id == orderLineId);

                // A line that cannot be loaded is also queued as unknown; the bulk update then
                // matches no row for that id.
                if (orderLine == null)
                {
                    unknowns.Add(orderLineId);
                    continue;
                }

                // Work off Remaining qty
                var remainingQty = orderLine.Quantity;

                // Get the Available inventory for the line
                var uAvailableInventory = new List<AvailableInventory>();
                // Unlike the area passes, LIFO here reverses creation-time order within each
                // allocation sequence: newest stock first under LIFO, oldest first otherwise.
                if (orderLine.OrderHeader.UseLIFO)
                {
                    uAvailableInventory = [.. availableInventory
                                            .Where(i => i.Quantity > 0)
                                            .OrderBy(i => i.AllocationSequence)
                                            .ThenByDescending(i => i.CreateDateTime)];
                }
                else
                {
                    uAvailableInventory = [.. availableInventory
                                            .Where(i => i.Quantity > 0)
                                            .OrderBy(i => i.AllocationSequence)
                                            .ThenBy(i => i.CreateDateTime)];
                }

                foreach (var inventory in uAvailableInventory)
                {
                    try
                    {
                        // Records were already filtered to positive quantities, so this guard and
                        // the one below only matter if the list holds stale figures.
                        if (inventory.Quantity <= 0) continue;
                        if (remainingQty <= 0) break;
                        if (remainingQty <= inventory.Quantity)
                        {
                            // Update the order line - line has all needed inventory and we are done
                            if (orderLine.PickLocationId == null || orderLine.PickLocationId == dummyLocId)
                            {
                                orderLine.PickLocationId = inventory.LocationId;
                            }

                            inventory.Quantity -= remainingQty;

                            break;
                        }
                        else
                        {
                            // the line will be partially filled
                            orderLine.Quantity = inventory.Quantity;

                            orderLine.PickLocationId = inventory.LocationId;

                            remainingQty -= inventory.Quantity;

                            inventory.Quantity = 0;

                            // Creating New order line
                            var newOrderLine = new OrderDetail
                            {
                                LineNumber = orderLine.LineNumber,
                                LineValue = orderLine.LineValue,
                                Notes = orderLine.Notes,
                                Quantity = remainingQty,
                                Sequence = orderLine.Sequence,
                                OrderHeaderId = orderLine.OrderHeaderId,
                                ItemMasterId = orderLine.ItemMasterId,
                                DeviceId = orderLine.DeviceId,
                                OrderDetailPicks = [],
                                HostId = orderLine.HostId,
                                PresentationPriority = orderLine.PresentationPriority,
                                Color = orderLine.Color,
                                BundleNumber = orderLine.BundleNumber

                            };

                            _db.OrderDetails.Add(newOrderLine);
                            // This save fills in the new line's Id. The entity itself is kept so
                            // that Id can be read when the nested pass starts.
                            await _db.SaveChangesAsync();
                            remainingLines.Add(newOrderLine);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Allocation Error");
                        throw;
                    }
                }

                // Save Allocations 
                await _db.SaveChangesAsync();

                // Get available Inventory
                result = await GetAvailableInventoriesAsync(masterId.ItemMasterId, locIds);

                // The list read again here replaces the one used and changed in memory, so the
                // next line of this item master works off what GetAvailableInventoriesAsync now
                // reports.
                availableInventory = result.Where(i => i.Quantity > 0).ToList();

                // A line that found no usable record still has a null or unknown location and is
                // queued for the bulk update. Unlike the empty-inventory case above, it is also
                // returned.
                if (orderLine.PickLocationId == null || orderLine.PickLocationId == dummyLocId)
                {
                    unknowns.Add(orderLine.Id);
                }

                // Add line to allocated lines
                allocatedLines.Add(orderLineId);
            }
        }

        if (unknowns.Count > 0)
        {
            // Bulk update outside the change tracker, so the tracked order lines loaded above keep
            // their in-memory PickLocationId values.
            await _db.OrderDetails
            .Where(od => unknowns.Contains(od.Id))
            .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, od => dummyLocId))
            .ConfigureAwait(false)
            ;
        }

        if (remainingLines.Any())
        {
            // Recursion stops once a pass makes no split. DoAllocateOrderLinesAsync has no catch
            // of its own, so an error in a nested pass surfaces in the public overload and
            // discards every id gathered so far.
            var outstanding = remainingLines.Select(od => od.Id).ToList();

            // The ids returned by the nested pass are appended to this pass's result.
            var moreLines = await DoAllocateOrderLinesAsync(outstanding, locIds);
            allocatedLines.AddRange(moreLines);
        }

        return allocatedLines;
    }

}
