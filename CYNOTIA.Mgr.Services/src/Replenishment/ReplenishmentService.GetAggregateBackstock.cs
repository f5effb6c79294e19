/*
 * Collects backstock inventory for a set of items and returns it grouped by item master id, with
 * each item's records in the order they should be drawn down. The query is built step by step:
 * first it is limited to the given items at case or pallet locations, then narrowed by the
 * need-calculation mode and an optional zone filter. Finally it is grouped and sorted by the
 * depletion strategy and read in one async database call.
 */
using ErrorOr;
using LinqKit;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Dom.Entities.Enums;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.Replenishment;
using CYNOTIA.Mgr.Dom.Extensions;
using CYNOTIA.Mgr.Dom.Handlers;
using CYNOTIA.Mgr.Dom.StdMessages.Item;
using CYNOTIA.Mgr.Dom.StdMessages.Lot;
using CYNOTIA.Mgr.Dom.StdMessages.Replenishment;
using CYNOTIA.Mgr.Services.Abst;


namespace CYNOTIA.Mgr.Services.Replenishment;

public partial class ReplenishmentService : IReplenishmentService
{
    private async Task<Dictionary<int, Inventory[]>> GetAggregateBackstock(GetAggregateBackstockData data)
    {
        // The ids are put in a list so the Contains below can be translated into a SQL IN clause.
        var itemIds = data.Items.Select(i => i.Id).ToList();
        
        var inventory = dbContext.Inventories
            .Include(i => i.Location)
            .Where(i => itemIds.Contains(i.ItemMasterId) && i.Location != null && (i.Location.LocType == LocationType.Case || i.Location.LocType == LocationType.Pallet));

        // Any other need-calculation value adds no filter here.
        switch (data.NeedCalc)
        {
            case ReplenInventoryNeedCalculationType.ReserveZones:
                inventory = inventory.Where(i => i.Location != null && i.Location.Zone != null && i.Location.Zone.Type == ZoneType.Reserve);
                break;
            
            case ReplenInventoryNeedCalculationType.DifferentThanHomeLocations:
                // OfType<int> drops items that have no home location, so such an item excludes
                // nothing.
                var itemHomeIds = data.Items.Select(i => i.HomeLocationId).OfType<int>().ToList();
                // Inventory with no location id is kept. For example, home ids [5, 9] drop records
                // at locations 5 and 9 for every item, not only for the item homed there.
                inventory = inventory.Where(i => !i.LocationId.HasValue || !itemHomeIds.Contains(i.LocationId.Value));
                break;
        }    

        // This filter is applied only when requested, and it then excludes records whose location
        // has no zone.
        if (data.FilterToZones)
        {
            inventory = inventory.Where(i => i.Location != null 
                                             && i.Location.ZoneId != null
                                             && data.ZoneIds.Contains((int)i.Location.ZoneId));    
        }
        

        switch (data.DepleteStrategy)
        {
            // Records with the smallest quantities come first, and ties get no further ordering.
            case ReplenBackstockDepletionStrategy.QuantityAscendOlder:
                return await inventory
                    .GroupBy(i => i.ItemMasterId)
                    .Select(g => new 
                    { 
                        g.Key, 
                        Inventory = g
                            .OrderBy(i => i.Quantity)
                            .ToArray()
                    })
                    .ToDictionaryAsync(g => g.Key, g => g.Inventory)
                    .ConfigureAwait(false);

            case ReplenBackstockDepletionStrategy.QuantityDescendOlder:
                return await inventory
                    .GroupBy(i => i.ItemMasterId)
                    .Select(g => new 
                    { 
                        g.Key, 
                        Inventory = g
                            .OrderByDescending(i => i.Quantity)
                            .ThenBy(i => i.CreateDateTime)
                            .ToArray()
                    })
                    .ToDictionaryAsync(g => g.Key, g => g.Inventory)
                    .ConfigureAwait(false);

            // Records without a lot are dropped inside each group, so an item whose stock has no
            // lots maps to an empty array.
            case ReplenBackstockDepletionStrategy.NearExpirationDateFirst:
                return await inventory
                    .GroupBy(i => i.ItemMasterId)
                    .Select(g => new 
                    { 
                        g.Key, 
                        Inventory = g
                            .Where(i => i.Lot != null)
                            .OrderBy(i => i.Lot.ExpirationDate)
                            .ToArray()
                    })
                    .ToDictionaryAsync(g => g.Key, g => g.Inventory)
                    .ConfigureAwait(false);
            
            // An unrecognized strategy returns an empty dictionary. Under every strategy, an item
            // with no matching inventory has no key.
            default:
                return new();
        }
    }
}
