/*
 * Builds, for a batch of replenishment tasks, the two lookup tables the need calculation reads:
 * open pick-ticket quantity per item and available and buffered inventory per item. Open
 * quantities come from the pick ticket line service, scoped to the user's zones when zone
 * restriction is on, and the same zone filter is put on the inventory query so both tables cover
 * the same zones. Inventory is summed in the database by two grouped queries, one for
 * zone-calculated tasks and one for home-location tasks, whose results are merged into one
 * dictionary keyed by item id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Constants;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment;

public partial class ReplenishmentService : IReplenishmentService
{
    /// <summary>
    /// Tasks with any other calculation type still feed the open-order lookup but get no inventory
    /// entry here. Home-location sums are copied in after zone sums, so an item found in tasks of
    /// both types ends up with its home-location figures.
    /// </summary>
    private async Task<ReplenAggregateNeedData> GetAggregateNeedDataAsync(GetAggregateNeedData data, List<ReplenishmentTask> tasks)
    {
        var itemMasterIds = tasks.Select(t => t.ItemMasterId).ToList();
        // Only stock in Pick or Replenish locations is counted; stock anywhere else is dropped
        // before either sum.
        var inventoriesQry = dbContext.Inventories.Where(i => i.Location != null &&
                                                                (i.Location.LocType == LocationType.Pick ||
                                                                 i.Location.LocType == LocationType.Replenish));
        // Replaced in both branches below; the empty instance is never returned.
        var openOrderSums = new Dictionary<int, int>();
        if(data.RestrictByZone)
        {
            openOrderSums = await pickTicketLineService.GetTotalOpenPickTicketLineQtyForItemsByZonesAsync(itemMasterIds, data.UserZoneIds, true)
                                                 .ConfigureAwait(false);
            // Under zone restriction, inventory in a location without a zone falls out; the ZoneId
            // null check comes before the cast.
            inventoriesQry = inventoriesQry.Where(i => i.Location != null && i.Location.ZoneId != null && data.UserZoneIds.Contains((int)i.Location.ZoneId));
        }
        else
        {
            openOrderSums = await pickTicketLineService.GetTotalOpenPickTicketLineQtyForItemsAsync(itemMasterIds, true)
                                                 .ConfigureAwait(false);
        }
        
        var availableInventorySums = new Dictionary<int, InventoryQuantity>();

        var zoneItemTasks = tasks.Where(t => t.InventoryNeedCalculationType == ReplenInventoryNeedCalculationType.Zone);
        // OfType<int> leaves out any null item ids, so such tasks get no inventory entry.
        var zoneItemIds = zoneItemTasks.Select(t => t.ItemMasterId).OfType<int>();

        // Available counts stock in Pick locations whose zone is a Pick zone, while Buffered
        // counts all Replenish-location stock. Example: 10 units in a pick location of a pick
        // zone, 4 in a pick location of another zone type and 20 in a replenish location give
        // Available 10, Buffered 20. An item with no matching inventory rows forms no group and so
        // gets no entry.
        var zoneItemInventorySums = await inventoriesQry.Where(i => zoneItemIds.Contains(i.ItemMasterId))
                                                        .GroupBy(od => od.ItemMasterId)
                                                        .Select(g => new
                                                                     {
                                                                         g.Key,
                                                                         AvailableQuantity = g.Where(i => i.Location != null && 
                                                                                                          i.Location.LocType == LocationType.Pick &&
                                                                                                          i.Location.Zone != null && 
                                                                                                          i.Location.Zone.Type == ZoneType.Pick)
                                                                                              .Sum(od => od.Quantity),
                                                                         BufferedQuantity = g.Where(i => i.Location != null && 
                                                                                                         i.Location.LocType == LocationType.Replenish)
                                                                                             .Sum(od => od.Quantity)
                                                                     })
                                                        .ToDictionaryAsync(g => g.Key, g => new InventoryQuantity
                                                                                            {
                                                                                                AvailableQuantity = g.AvailableQuantity,
                                                                                                BufferedQuantity = g.BufferedQuantity
                                                                                            }).ConfigureAwait(false);
        // The indexer overwrites rather than adds, so a repeated key keeps the last value.
        zoneItemInventorySums.ForEach(kp => availableInventorySums[kp.Key] = kp.Value);

        // For these items Available is Pick-location stock only where the row's LocationId equals
        // the item's HomeLocationId, and Buffered is worked out as in the zone query. Example: 6
        // units in the home slot, 9 in another pick slot and 5 in a replenish location give
        // Available 6, Buffered 5.
        var homeLocationTasks = tasks.Where(t => t.InventoryNeedCalculationType == ReplenInventoryNeedCalculationType.HomeLocation);
        var homeLocationItemIds = homeLocationTasks.Select(t => t.ItemMasterId).OfType<int>();
        // Only stock in the item's own home location is available; an item with no home location
        // gets an entry with AvailableQuantity 0 but still shows its rework quantity.

        var homeLocationInventorySums =
            await inventoriesQry.Where(i => homeLocationItemIds.Contains(i.ItemMasterId))
                                .GroupBy(od => od.ItemMasterId)
                                .Select(g => new
                                             {
                                                 g.Key,
                                                 AvailableQuantity = g.Where(i => i.Location != null &&
                                                                                  i.Location.LocType == LocationType.Pick &&
                                                                                  i.LocationId.HasValue &&
                                                                                  i.LocationId == i.ItemMaster.HomeLocationId)
                                                                      .Sum(od => od.Quantity),
                                                 BufferedQuantity = g.Where(i => i.Location != null && 
                                                                                 i.Location.LocType == LocationType.Replenish)
                                                                     .Sum(od => od.Quantity)
                                             })
                                .ToDictionaryAsync(g => g.Key, g => new InventoryQuantity
                                                                    {
                                                                        AvailableQuantity = g.AvailableQuantity,
                                                                        BufferedQuantity = g.BufferedQuantity
                                                                    }).ConfigureAwait(false);
        // Runs after the zone merge, so these values win for any item in both sets.
        homeLocationInventorySums.ForEach(kp => availableInventorySums[kp.Key] = kp.Value);
            
        // Items absent from AvailableInventorySums had no matching inventory rows or no task of
        // either calculation type.
        return new ReplenAggregateNeedData
               {
                   OpenOrderSums = openOrderSums,
                   AvailableInventorySums = availableInventorySums
               };
    }
}
