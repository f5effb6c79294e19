using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Allocation.Models;
using CYNOTIA.Mgr.Services.AppSetting;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete]
public class LegacyAllocationHomeService : LegacyAllocationServiceBase, ILegacyAllocationService
{
    public LegacyAllocationHomeService(ILogger<LegacyAllocationServiceBase> logger, ManagerContext db, IAppSettingsService appSettingsService, ILegacyLocationService locationService) : base(logger,
        db, appSettingsService, locationService)
    {
    }

    /// <summary>
    /// Allocates (set PickLocationId) the specified orderDetails to the actual Item home location.
    /// </summary>
    public override IEnumerable<int> AllocateOrderLines(IEnumerable<int> lineIds)
    {
        var allocatedLineIds = new List<int>();
        // An empty input returns an empty list before any query runs.
        if (!lineIds.Any())
        {
            return allocatedLineIds; //short-circuit
        }

        // Order Details don't each contain item info so group lines by item, so we can allocate
        // them all at once. This improves perforamance drastically. If we don't do this we kill performance,
        // but if we do group the items our performance dependency becomes number of orders rather than
        // number of lines. (i.e. if 1000 line order, we did 1000 queries before and now we do 1 query).
        var itemToOrderLineMap = _db.OrderDetails
            .Where(od => lineIds.Contains(od.Id))
            .GroupBy(od => od.ItemMasterId)
            .ToDictionary(g => g.Key, g => g.Select(od => od.Id));

        // Get a map of item ids to their home locations to be used later. This is the actual item home location, not the user defined dummy home location.
        // This home location map is going to allow us to create a "dummy" historic pickflow so the user gets a distinct list.
        var itemHomeLocMap = _db.ItemMasters.Where(i => itemToOrderLineMap.Keys.Contains(i.Id))
            .ToDictionary(i => i.Id, i => i.HomeLocationId);

        // The unknown location id is read once and reused for every item that lacks a home
        // location.
        var unknownId = _locationService.GetUnknownLocationId(); // if item doesn't have home loc, we must send user to '?'

        foreach (var kvp in itemToOrderLineMap)
        {
            // Every item referenced by the lines is looked up here by its id.
            var homeLocId = itemHomeLocMap[kvp.Key];
            // Items without a home location send their lines to the unknown location.
            if (!homeLocId.HasValue)
            {
                // One bulk update sets the location for all lines of an item. This avoids one
                // query per line.
                _db.OrderDetails
                    .Where(od => kvp.Value.Contains(od.Id))
                    .ExecuteUpdate(x => x.SetProperty(od => od.PickLocationId, unknownId));
            }
            else
            {
                _db.OrderDetails
                    .Where(od => kvp.Value.Contains(od.Id))
                    .ExecuteUpdate(x => x.SetProperty(od => od.PickLocationId, homeLocId));
            }

            // Lines count as allocated whether they went to a home location or to the unknown
            // location.
            allocatedLineIds.AddRange(kvp.Value);
        }

        return allocatedLineIds;
    }

    public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds)
    {
        var allocatedLineIds = new List<int>();
        // An empty input returns an empty list before any query runs.
        if (!lineIds.Any())
        {
            return allocatedLineIds; //short-circuit
        }

        // Order Details don't each contain item info so group lines by item, so we can allocate
        // them all at once. This improves perforamance drastically. If we don't do this we kill performance,
        // but if we do group the items our performance dependency becomes number of orders rather than
        // number of lines. (i.e. if 1000 line order, we did 1000 queries before and now we do 1 query).
        var itemToOrderLineMap = await _db.OrderDetails
            .Where(od => lineIds.Contains(od.Id))
            .GroupBy(od => od.ItemMasterId)
            .ToDictionaryAsync(g => g.Key, g => g.Select(od => od.Id))
            .ConfigureAwait(false);

        // Get a map of item ids to their home locations to be used later. This is the actual item home location, not the user defined dummy home location.
        // This home location map is going to allow us to create a "dummy" historic pickflow so the user gets a distinct list.
        var itemHomeLocMap = await _db.ItemMasters.Where(i => itemToOrderLineMap.Keys.Contains(i.Id))
            .ToDictionaryAsync(i => i.Id, i => i.HomeLocationId).ConfigureAwait(false);

        var unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false); // if item doesn't have home loc, we must send user to '?'

        foreach (var kvp in itemToOrderLineMap)
        {
            var homeLocId = itemHomeLocMap[kvp.Key];
            // Same rule as the synchronous version: no home location means the lines go to the
            // unknown location.
            if (!homeLocId.HasValue)
            {
                await _db.OrderDetails
                    .Where(od => kvp.Value.Contains(od.Id))
                    .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, unknownId)).ConfigureAwait(false);
            }
            else
            {
                await _db.OrderDetails
                    .Where(od => kvp.Value.Contains(od.Id))
                    .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, homeLocId)).ConfigureAwait(false);
            }

            // Lines count as allocated whether they went to a home location or to the unknown
            // location.
            allocatedLineIds.AddRange(kvp.Value);
        }

        return allocatedLineIds;
    }

    public override async Task<IEnumerable<int>> AllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
    {
        // Any failure is logged and an empty list is returned.
        try
        {
            return await DoAllocateOrderLinesAsync(lineIds, locIds).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Allocation Error");
        }
        return Array.Empty<int>();
    }
    
    private async Task<IEnumerable<int>> DoAllocateOrderLinesAsync(IEnumerable<int> lineIds, List<int> locIds)
        {
            // The unknown location id is read once. It marks a line as still unplaced, so such
            // lines are picked up again on a later run.
            var dummyLocId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false); // "dummy" id to store in order details for unknown user homeloc. 
            
            // Order Details don't each contain item info so group lines by item, so we can allocate
            // them all at once. This improves perforamance drastically. If we don't do this we kill performance,
            // but if we do group the items our performance dependency becomes number of orders rather than
            // number of lines. (i.e. if 1000 line order, we did 1000 queries before and now we do 1 query).
            var itemToOrderLineMap = (await _db.OrderDetails
                    .AsNoTracking()
                    .Where(od => lineIds.Contains(od.Id) && od.Status == 0 && (od.PickLocationId == null || od.PickLocationId == dummyLocId)) // some already allocated lines may be assigned to the dummy user location so we need to recheck
                    .OrderBy(od => od.OrderHeader.Sequence).ThenBy(od => od.OrderHeader.CreateDateTime)
                    .ThenBy(od => od.Sequence)
                    .Select(od => new {od.Id, od.ItemMasterId})
                    .ToListAsync().ConfigureAwait(false))
                .GroupBy(od => od.ItemMasterId)
                .Select(od => new {ItemMasterId = od.Key, LineIds = od.Select(a => a.Id)})
                .ToArray();

            var onLines = new List<OrderDetail>();
            var unknowns = new List<int>();
            var allocatedLineIds = new List<int>();
            
            foreach (var item in itemToOrderLineMap)
            {
                // Inventory is read once per item, and locations with zero or less are dropped.
                var inventories = (await GetAvailableInventoriesAsync(item.ItemMasterId, locIds)).Where(i => i.Quantity > 0).ToList();
                foreach (var lineId in item.LineIds)
                {
                    // When no stock is left for the item, every remaining line of that item goes
                    // to the unknown location.
                    if (inventories == null || inventories.Count < 1)
                    {
                        // we need to recheck in case something else elsewhere has resolved this since we grouped the lines by item. 
                        unknowns.Add(lineId);
                        continue;
                    }
                    var orderDetail = await _db.OrderDetails
                        .Include(od => od.OrderHeader)
                        .FirstOrDefaultAsync(l => l.Id == lineId);
                    // A line missing by the time it is loaded goes to the unknown location.
                    if (orderDetail == null)
                    {
                        unknowns.Add(lineId);
                        continue;
                    }

                    var quantity = orderDetail.Quantity;

                    List<AvailableInventory> locInventories;

                    // Both branches try lower AllocationSequence first. LIFO only changes the
                    // tie-break to the newest stock first, while the default takes the oldest
                    // first.
                    if (orderDetail.OrderHeader.UseLIFO)
                    {
                        locInventories = inventories.Where(i => i.Quantity > 0).OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.CreateDateTime).ToList();
                    }
                    else
                    {
                        locInventories = inventories.Where(i => i.Quantity > 0).OrderBy(i => i.AllocationSequence).ThenBy(i => i.CreateDateTime).ToList();
                    }

                    foreach(var inv in locInventories)
                    {
                        if (inv.Quantity <= 0)
                        {
                            continue;
                        }
                        
                        try
                        {
                            // Once the quantity is covered, no further location is used.
                            if (quantity <= 0)
                            {
                                break;
                            }
                            else if (quantity <= inv.Quantity)
                            {
                                // A location is only set when the line has none or holds the
                                // unknown placeholder. An existing real pick location is kept.
                                if (orderDetail.PickLocationId == null || orderDetail.PickLocationId == dummyLocId)
                                {
                                    orderDetail.PickLocationId = inv.LocationId;
                                }

                                // Taking the quantity off the in-memory record stops the next
                                // location loop from counting this stock twice.
                                inv.Quantity -= quantity;
                                break;
                            }
                            else
                            {
                                // Splitting keeps this line at the quantity this location can
                                // cover and moves the remainder to a new line. For example, 10
                                // ordered against 4 stocked leaves this line at 4 here and creates
                                // a new line for 6.
                                orderDetail.Quantity = inv.Quantity;
                                orderDetail.PickLocationId = inv.LocationId;
                                quantity -= inv.Quantity;
                                inv.Quantity = 0;
                                var newOd = new OrderDetail
                                {
                                    LineNumber = orderDetail.LineNumber,
                                    Notes = orderDetail.Notes,
                                    Quantity = quantity,
                                    Sequence = orderDetail.Sequence,
                                    OrderHeaderId = orderDetail.OrderHeaderId,
                                    ItemMasterId = orderDetail.ItemMasterId,
                                    DeviceId = orderDetail.DeviceId,
                                    OrderDetailPicks = new List<OrderDetailPick>(),
                                    HostId = orderDetail.HostId,
                                    LineValue = orderDetail.LineValue,
                                    PresentationPriority = orderDetail.PresentationPriority,
                                    Color = orderDetail.Color
                                }; // add new order detail for remaining quantity
                                _db.Entry(orderDetail).State = EntityState.Modified;
                                _db.OrderDetails.Add(newOd);
                                // This save must happen before the new line's Id is read for the
                                // recursive pass below. The new line only gets its Id once it is
                                // stored.
                                await _db.SaveChangesAsync();
                                
                                onLines.Add(newOd);
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.LogError(e, "Allocation Error");
                            throw;
                        }
                    }

                    await _db.SaveChangesAsync();
                    // the inventory location modifications were in-memory, so we should re-query the inventory and re-save (as the pick location may have been modified above too).
                    inventories = (await GetAvailableInventoriesAsync(item.ItemMasterId, locIds)).Where(i => i.Quantity > 0).ToList();
                    // A line that still has no real location after the loop goes to the unknown
                    // location. This covers a loop that never assigned one.
                    if (orderDetail.PickLocationId == null || orderDetail.PickLocationId == dummyLocId)
                    {
                        unknowns.Add(orderDetail.Id);
                    }
                }

                allocatedLineIds.AddRange(item.LineIds);
            }
            
            // wherever we weren't able the assign a location, we gotta assign to the dummy unknown so the allocation remains a distinct list.
            if (unknowns.Count > 0)
            {
                // All unplaced lines are set to the unknown location in one bulk update. This
                // keeps every line in the allocation on some location.
                await _db.OrderDetails
                    .Where(od => unknowns.Contains(od.Id))
                    .ExecuteUpdateAsync(x => x.SetProperty(od => od.PickLocationId, dummyLocId)).ConfigureAwait(false);
            }

            if (onLines.Any())
            {
                var ids = onLines.Select(od => od.Id).ToList();
                // Split-off lines go through the same allocation with the same locations. Each
                // pass either places a remainder fully, splits it again against the next stock, or
                // sends it to the unknown location.
                allocatedLineIds.AddRange(await DoAllocateOrderLinesAsync(ids, locIds));
            }

            return allocatedLineIds;
        }
}
