using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Allocation.Models;
using CYNOTIA.Mgr.Services.AppSetting;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

#pragma warning disable

[Obsolete]
public class LegacyAllocationInventoryByShipDateService(
    ILogger<LegacyAllocationServiceBase> logger,
    ManagerContext db,
    IAppSettingsService appSettingsService,
    ILegacyLocationService locationService
) : LegacyAllocationServiceBase(logger, db, appSettingsService, locationService), ILegacyAllocationService
{
    public override IOrderedQueryable<OrderDetail> ApplyOrderLineOrdering(IQueryable<OrderDetail> query)
    {
        // Ship-by date first, then order sequence, then order creation time, then line sequence.
        // This is the same order the allocation queries use.
        return query
                .OrderBy(od => od.OrderHeader.ShipByDateTime)
                .ThenBy(od => od.OrderHeader.Sequence)
                .ThenBy(od => od.OrderHeader.CreateDateTime)
                .ThenBy(od => od.Sequence)
            ;
    }

    public override IEnumerable<int> AllocateOrderLines(IEnumerable<int> lineIds)
    {
        try
        {
            var allocatedIds = new List<int>();
            // The unknown location counts the same as "no location" everywhere in this method.
            var unknownId = _locationService.GetUnknownLocationId();
            // Only lines with no location or the unknown location are taken, so lines that already
            // have a real pick location are never moved. Lines are grouped by item, and within
            // each item they keep the ship-date order.
            var allOrderLines = _db.OrderDetails
                .Where(od => lineIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocationId == unknownId))
                .OrderBy(od => od.OrderHeader.ShipByDateTime)
                .ThenBy(od => od.OrderHeader.Sequence)
                .ThenBy(od => od.OrderHeader.CreateDateTime)
                .ThenBy(od => od.Sequence)
                .Select(od => new { od.Id, od.ItemMasterId })
                .ToArray()
                .GroupBy(od => od.ItemMasterId)
                .ToDictionary(g => g.Key, g => g.Select(od => od.Id).ToList());

            var unknowns = new List<int>();

            // Track order lines that are still without a pick location after allocation
            var remainingUnknownOrderLineIds = new HashSet<int>();

            foreach (var kvp in allOrderLines)
            {
                foreach (var orderLineId in kvp.Value)
                {
                    // We have to query for it, otherwise if we use the value object, EF thinks that it's a new object,
                    // and tries to insert it...
                    var orderLine = _db.OrderDetails.Include(od => od.OrderHeader).First(l => l.Id == orderLineId);
                    var remainingQty = orderLine.Quantity;

                    //Go through the inventory for this item.
                    var invRecs = new List<AvailableInventory>();
                    // LIFO and FIFO differ only in the tiebreak on CreateDateTime.
                    // AllocationSequence always ranks first.
                    if (orderLine.OrderHeader.UseLIFO)
                    {
                        //No need to check for predefined inv to start with etc.
                        invRecs = GetAllAvailableInventories(new(orderLine.ItemMasterId))
                                .Where(i => i.Quantity > 0)
                                .OrderBy(i => i.AllocationSequence)
                                .ThenByDescending(i => i.CreateDateTime)
                                .ToList()
                            ;
                    }
                    else
                    {
                        //No need to check for predefined inv to start with etc.
                        invRecs = GetAllAvailableInventories(new(orderLine.ItemMasterId))
                                .Where(i => i.Quantity > 0)
                                .OrderBy(i => i.AllocationSequence)
                                .ThenBy(i => i.CreateDateTime)
                                .ToList()
                            ;
                    }
                    //We go until the line quantity become zero, at which time we update the order line?
                    foreach (var currInv in invRecs)
                    {
                        // A failure on one inventory record is logged and ends the whole call, so a
                        // split is never left half done.
                        try
                        {
                            if (currInv.Quantity <= 0)
                            {
                                continue;
                            }

                            // Zero or negative line quantities take no stock and keep their
                            // current location.
                            if (remainingQty <= 0)
                            {
                                break;
                            }

                            // Exact or surplus stock: the whole line fits in this record, so no
                            // split is needed.
                            if (remainingQty <= currInv.Quantity)
                            {
                                //We have enough inv to complete the current line; the line is complete now
                                if (orderLine.PickLocationId is null || orderLine.PickLocationId == unknownId)
                                {
                                    orderLine.PickLocationId = currInv.LocationId;
                                }
                                // Only the in-memory inventory record is reduced; the next order
                                // line reads the inventory again.
                                currInv.Quantity -= remainingQty;
                                break;
                            }
                            else
                            {
                                //We don't have enough inv to complete the current order line
                                //We need to save the status (as we now have a partial allocation, it should no longer be an order line managed by the replenish process)
                                orderLine.Quantity = currInv.Quantity;
                                orderLine.PickLocationId = currInv.LocationId;
                                remainingQty -= currInv.Quantity;
                                currInv.Quantity = 0;

                                //Create the new order line, that will represent the part of the order that we don't have inv for.
                                var newOrderLine = new OrderDetail()
                                {
                                    LineNumber = orderLine.LineNumber,
                                    LineValue = orderLine.LineValue,
                                    Notes = orderLine.Notes,
                                    Quantity = remainingQty,
                                    Sequence = orderLine.Sequence,
                                    OrderHeaderId = orderLine.OrderHeaderId,
                                    ItemMasterId = orderLine.ItemMasterId,
                                    DeviceId = orderLine.DeviceId,
                                    OrderDetailPicks = new List<OrderDetailPick>(),
                                    HostId = orderLine.HostId,
                                    PresentationPriority = orderLine.PresentationPriority,
                                    Color = orderLine.Color,
                                    BundleNumber = orderLine.BundleNumber,
                                };

                                //Save the new order line
                                _db.OrderDetails.Add(newOrderLine);
                                // The save gives the new line its Id, which it needs before it is
                                // added to the retry list; the list then goes back through
                                // AllocateOrderLines.
                                _db.SaveChanges();

                                //Add it to the list of new lines (incompletes) that we need to go through for allocation later.
                                unknowns.Add(newOrderLine.Id);
                                // Only one split happens per pass. The remainder is handled by the
                                // recursive call at the end, which reads inventory again.
                                break; //We don't want to process any more inv for this order line.
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Allocation Error");
                            throw;
                        }
                    }
                    // Saves the location and quantity changes for this line before the next line
                    // reads inventory.
                    _db.SaveChanges();
                    // A line that found no stock at all ends up here.
                    if (orderLine.PickLocationId is null || orderLine.PickLocationId == unknownId)
                    {
                        remainingUnknownOrderLineIds.Add(orderLine.Id);
                    }
                    // The line is reported even if it stayed on the unknown location, so this list
                    // means "processed", not "given stock".
                    allocatedIds.Add(orderLineId);
                }
            }
            //We assign the unassigned lines to the unknown location id, and never try again.
            //This prevents the PPP service from just requeueing the same lines again and again if they can't be allocated
            if (remainingUnknownOrderLineIds.Any())
            {
                // This runs straight against the database, not through the change tracker. It
                // fixes unallocated lines on the unknown location so the query at the top, which
                // does pick up unknown-location lines, will not produce a new split for them here.
                _db.OrderDetails
                        .Where(od => remainingUnknownOrderLineIds.Contains(od.Id))
                        .ExecuteUpdate(x =>
                            x.SetProperty(od => od.PickLocationId, od => unknownId)
                        )
                    ;
            }

            if (unknowns.Any())
            {
                // Recursion over split-off lines. It ends when a pass creates no more splits,
                // because each split line is handed only the stock left after earlier passes.
                var moreAllocatedIds = AllocateOrderLines(unknowns);
                allocatedIds.AddRange(moreAllocatedIds);
            }
            return allocatedIds;
        }
        catch (Exception ex)
        {
            // Any failure abandons the whole call and reports no ids.
            // Saves already made stay in place.
            _logger.LogError(ex, "Allocation Error");
            return Array.Empty<int>();
        }
    }

    /// <summary>
    /// Async copy of AllocateOrderLines. The one difference is that an order line deleted since the
    /// first query is skipped rather than throwing.
    /// </summary>
    public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds)
    {
        try
        {
            var allocatedIds = new List<int>();
            var unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

            var lines = await _db.OrderDetails
                .Where(od => lineIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocationId == unknownId))
                .OrderBy(od => od.OrderHeader.ShipByDateTime)
                .ThenBy(od => od.OrderHeader.Sequence)
                .ThenBy(od => od.OrderHeader.CreateDateTime)
                .ThenBy(od => od.Sequence)
                .Select(od => new { od.Id, od.ItemMasterId })
                .ToArrayAsync().ConfigureAwait(false);

            var allOrderLines = lines.GroupBy(od => od.ItemMasterId).ToDictionary(g => g.Key,
                g => g.Select(od => od.Id).ToList());

            var unknowns = new List<int>();

            // Track order lines that are still without a pick location after allocation
            var remainingUnknownOrderLineIds = new HashSet<int>();

            foreach (var kvp in allOrderLines)
            {
                foreach (var orderLineId in kvp.Value)
                {
                    var orderLine = await _db.OrderDetails.Include(od => od.OrderHeader)
                        .FirstOrDefaultAsync(l => l.Id == orderLineId).ConfigureAwait(false);
                    // The line may have been removed since the id query ran; it is then neither
                    // allocated nor reported.
                    if (orderLine is null)
                    {
                        continue;
                    }
                    var remainingQty = orderLine.Quantity;

                    //Go through the inventory for this item.
                    var invRecs = new List<AvailableInventory>();
                    if (orderLine.OrderHeader.UseLIFO)
                    {
                        //No need to check for predefined inv to start with etc.
                        invRecs = (await GetAllAvailableInventoriesAsync(new(orderLine.ItemMasterId)).ConfigureAwait(false))
                                .Where(i => i.Quantity > 0)
                                .OrderBy(i => i.AllocationSequence)
                                .ThenByDescending(i => i.CreateDateTime)
                                .ToList()
                            ;
                    }
                    else
                    {
                        //No need to check for predefined inv to start with etc.
                        invRecs = (await GetAllAvailableInventoriesAsync(new(orderLine.ItemMasterId)).ConfigureAwait(false))
                                .Where(i => i.Quantity > 0)
                                .OrderBy(i => i.AllocationSequence)
                                .ThenBy(i => i.CreateDateTime)
                                .ToList()
                            ;
                    }
                    //We go until the line quantity become zero, at which time we update the order line?
                    foreach (var currInv in invRecs)
                    {
                        try
                        {
                            if (currInv.Quantity <= 0)
                            {
                                continue;
                            }

                            if (remainingQty <= 0)
                            {
                                break;
                            }

                            if (remainingQty <= currInv.Quantity)
                            {
                                //We have enough inv to complete the current line; the line is complete now
                                if (orderLine.PickLocationId is null || orderLine.PickLocationId == unknownId)
                                {
                                    orderLine.PickLocationId = currInv.LocationId;
                                }
                                currInv.Quantity -= remainingQty;
                                break;
                            }
                            else
                            {
                                //We don't have enough inv to complete the current order line
                                //We need to save the status (as we now have a partial allocation, it should no longer be an order line managed by the replenish process)
                                orderLine.Quantity = currInv.Quantity;
                                orderLine.PickLocationId = currInv.LocationId;
                                remainingQty -= currInv.Quantity;
                                currInv.Quantity = 0;

                                //Create the new order line, that will represent the part of the order that we don't have inv for.
                                var newOrderLine = new OrderDetail()
                                {
                                    LineNumber = orderLine.LineNumber,
                                    Notes = orderLine.Notes,
                                    Quantity = remainingQty,
                                    Sequence = orderLine.Sequence,
                                    OrderHeaderId = orderLine.OrderHeaderId,
                                    ItemMasterId = orderLine.ItemMasterId,
                                    DeviceId = orderLine.DeviceId,
                                    OrderDetailPicks = new List<OrderDetailPick>(),
                                    HostId = orderLine.HostId,
                                    LineValue = orderLine.LineValue,
                                    PresentationPriority = orderLine.PresentationPriority,
                                    Color = orderLine.Color,
                                    BundleNumber = orderLine.BundleNumber,
                                };

                                //Save the new order line
                                _db.OrderDetails.Add(newOrderLine);
                                // The save assigns the new line's Id before it goes into the retry
                                // list.
                                await _db.SaveChangesAsync().ConfigureAwait(false);

                                //Add it to the list of new lines (incompletes) that we need to go through for allocation later.
                                unknowns.Add(newOrderLine.Id);
                                break; //We don't want to process any more inv for this order line.
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Allocation Error");
                            throw;
                        }
                    }

                    // Persists this line's changes so the next inventory read sees them.
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                    if (orderLine.PickLocationId is null || orderLine.PickLocationId == unknownId)
                    {
                        remainingUnknownOrderLineIds.Add(orderLine.Id);
                    }
                    allocatedIds.Add(orderLineId);
                }
            }

            //We assign the unassigned lines to the unknown location id, and never try again.
            //This prevents the PPP service from just requeueing the same lines again and again if they can't be allocated
            if (remainingUnknownOrderLineIds.Count > 0)
            {
                // Pins still-unallocated lines to the unknown location directly in the database.
                await _db.OrderDetails
                        .Where(od => remainingUnknownOrderLineIds.Contains(od.Id))
                        .ExecuteUpdateAsync(x =>
                            x.SetProperty(od => od.PickLocationId, od => unknownId)
                        ).ConfigureAwait(false)
                    ;
            }
            if (unknowns.Count > 0)
            {
                // Allocates the split-off remainders. This stops once a pass creates no new lines.
                var moreAllocatedIds = await AllocateOrderLinesAsync(unknowns).ConfigureAwait(false);
                allocatedIds.AddRange(moreAllocatedIds);
            }

            return allocatedIds;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Allocation Error");
            return Array.Empty<int>();
        }
    }

    /// <summary>
    /// Restricts allocation to the given locations. Any exception is logged and reported as no ids.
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

    private async Task<IEnumerable<int>> DoAllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
    {
        // The unknown location here is treated the same as a null pick location.
        var dummyLocId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
        var orderLineIds = await _db.OrderDetails
                .AsNoTracking()
                .Where(od => lineIds.Contains(od.Id) && od.Status == 0)
                .Where(od => od.PickLocationId == null || od.PickLocationId == dummyLocId)
                .OrderBy(od => od.OrderHeader.ShipByDateTime)
                .ThenBy(od => od.OrderHeader.Sequence)
                .ThenBy(od => od.OrderHeader.CreateDateTime)
                .ThenBy(od => od.Sequence)
                .Select(od => new { od.Id, od.ItemMasterId })
                .ToListAsync().ConfigureAwait(false)
            ;

        var allOrderLines = orderLineIds
            .GroupBy(od => od.ItemMasterId)
            .Select(g => new
            {
                ItemMasterId = g.Key,
                LineIds = g.Select(od => od.Id)
            })
            .ToArray()
            ;

        var newOrderLines = new List<OrderDetail>();
        var unknowns = new List<int>();
        var allocatedIds = new List<int>();

        // Inventory is read once per item, not once per line, and then refreshed after each line.
        for (int i = 0; i < allOrderLines.Length; i++)
        {
            //Go through the inventory for this item.
            var inv = await GetAvailableInventoriesAsync(allOrderLines[i].ItemMasterId, locIds);
            // The loop variable i is shadowed inside these lambdas; here it refers to the
            // inventory record.
            var invRecs = inv.Where(i => i.Quantity > 0).ToList();

            foreach (var orderLineId in allOrderLines[i].LineIds)
            {
                // Once an item has no stock left at these locations, the remaining lines for that
                // item go to the unknown list without being loaded.
                if (invRecs == null || invRecs.Count < 1)
                {
                    unknowns.Add(orderLineId);
                    continue;
                }

                var orderLine = await _db.OrderDetails.Include(od => od.OrderHeader)
                    .FirstOrDefaultAsync(l => l.Id == orderLineId);

                // A line that has disappeared is still sent to the unknown-location update, which
                // then affects no row.
                if (orderLine == null)
                {
                    unknowns.Add(orderLineId);
                    continue;
                }

                var remainingQty = orderLine.Quantity;

                //Go through the inventory for this item.
                var invRecs1 = new List<AvailableInventory>();
                if (orderLine.OrderHeader.UseLIFO)
                {
                    //No need to check for predefined inv to start with etc.
                    invRecs1 = invRecs
                            .Where(i => i.Quantity > 0)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenByDescending(i => i.CreateDateTime)
                            .ToList()
                        ;
                }
                else
                {
                    //No need to check for predefined inv to start with etc.
                    invRecs1 = invRecs
                            .Where(i => i.Quantity > 0)
                            .OrderBy(i => i.AllocationSequence)
                            .ThenBy(i => i.CreateDateTime)
                            .ToList()
                        ;
                }
                //We go until the line quantity become zero, at which time we update the order line?
                foreach (var currInv in invRecs1)
                {
                    try
                    {
                        if (currInv.Quantity <= 0)
                        {
                            continue;
                        }

                        if (remainingQty <= 0)
                        {
                            break;
                        }

                        if (remainingQty <= currInv.Quantity)
                        {
                            //We have enough inv to complete the current line; line is complete now
                            if (orderLine.PickLocationId is null || orderLine.PickLocationId == dummyLocId)
                            {
                                orderLine.PickLocationId = currInv.LocationId;
                            }
                            currInv.Quantity -= remainingQty;
                            break;
                        }
                        else
                        {
                            // Same split as above, e.g. a line of 10 against a record of 4 keeps 4
                            // here and creates a new line of 6.
                            orderLine.Quantity = currInv.Quantity;
                            orderLine.PickLocationId = currInv.LocationId;
                            remainingQty -= currInv.Quantity;
                            currInv.Quantity = 0;

                            //Create new order line that itll represent the remaining partial needs the order has that we don't have inventory for yet
                            var newOrderLine = new OrderDetail()
                            {
                                LineNumber = orderLine.LineNumber,
                                Notes = orderLine.Notes,
                                Quantity = remainingQty,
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
                            // Saving here assigns the new line's Id, which is read later when the
                            // recursive call is built.
                            await _db.SaveChangesAsync();
                            // Split lines are collected and allocated after the bulk unknown
                            // update. They are not added to unknowns, so they are not pinned.
                            newOrderLines.Add(newOrderLine);
                            break; //We don't want to process more inventory for this order line
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Allocation Error");
                        throw;
                    }
                }

                // Saves this line before inventory is re-read, so the next line does not count the
                // stock just taken.
                await _db.SaveChangesAsync();

                //Get the available inventory for this item again, to recalculate invRecs
                var invRecsUpdated = await GetAvailableInventoriesAsync(allOrderLines[i].ItemMasterId, locIds);
                invRecs = invRecsUpdated.Where(i => i.Quantity > 0).ToList();
                // Lines that took no stock from these locations are pinned to the unknown location
                // below.
                if (orderLine.PickLocationId == null || orderLine.PickLocationId == dummyLocId)
                {
                    unknowns.Add(orderLine.Id);
                }
                else
                {
                    allocatedIds.Add(orderLine.Id);
                }
            }
        }

        //We assign the unassigned lines to the dummy location id, and never try again.
        //This prevents the PPP service from just requeueing the same lines again and again if they can't be allocated
        if (unknowns.Count > 0)
        {
            // This bulk update bypasses the change tracker and applies to every id collected,
            // including ones skipped before loading.
            await _db.OrderDetails
                    .Where(od => unknowns.Contains(od.Id))
                    .ExecuteUpdateAsync(x =>
                        x.SetProperty(od => od.PickLocationId, od => dummyLocId)
                    ).ConfigureAwait(false)
                ;
        }

        if (newOrderLines.Any())
        {
            // Allocate the new lines that hold the remaining quantities
            var newLineIds = newOrderLines
                .Select(od => od.Id)
                .ToList();

            // The split-off lines are allocated against the same location list. The ids it returns
            // are added to this call's result.
            allocatedIds.AddRange(await DoAllocateOrderLinesAsync(newLineIds, locIds));
        }

        // Returns the ids of lines that were given stock from these locations.
        return allocatedIds;
    }

}
