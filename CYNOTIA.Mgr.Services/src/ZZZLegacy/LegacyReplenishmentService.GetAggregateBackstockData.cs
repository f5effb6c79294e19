/*
 * Gathers backstock and prime-moveable inventory for the requested items and returns it grouped by
 * item id, each group ordered for depletion. A single query is narrowed in stages: location type,
 * then the need-calculation rollup, then an optional area or zone filter. The depletion strategy
 * chooses the ordering inside each group, and the grouped query runs only at that point. Items
 * with no matching inventory get no dictionary key.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Enums;
using CYNOTIA.Mgr.Services.Tasks.Photon;
using CYNOTIA.Mgr.Dom.Extensions;
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Pick;

namespace CYNOTIA.Mgr.Services.ZZZLegacy
{
    /// <summary>
    /// Query Service for Inventory based calculations for Replenishment
    /// </summary>
    public partial class LegacyReplenishmentService : ILegacyReplenishmentService
    {
        private async Task<Dictionary<int, Inventory[]>> GetAggregateBackstockDataAsync(GetAggregateBackstockData data)
        {
            // The ids are collected into a list so that the Contains call below can be used inside
            // the database query.
            var itemIds = data.Items.Select(i => i.Id).ToList();

            IQueryable<Inventory> query = _db.Inventories
                .Include(i => i.Location)
                .Where(i => itemIds.Contains(i.ItemMasterId) &&
                            (i.Location.LocType == LocationType.Backstock ||
                             i.Location.LocType == LocationType.PrimeMoveable)
                   );

            // A need-calculation value with no case here leaves the query narrowed only by
            // location type.
            switch (data.NeedCalc)
            {
                case ReplenInventoryNeedCalculationType.BackstockRollup:
                    query = query.Where(i => i.Location.Area != null &&
                                             i.Location.Area.AreaType == AreaType.BackStock);
                    break;
                case ReplenInventoryNeedCalculationType.PrimeMoveableRollup:
                    query = query.Where(i => i.Location.Zone != null && i.Location.Zone.Type == ZoneType.PrimeMovable);
                    break;
                case ReplenInventoryNeedCalculationType.LocationOffHomeLocationRollup:
                    // OfType<int> drops items without a home location, so home ids {5, null, 9}
                    // become [5, 9].
                    var itemHomeIds = data.Items.Select(i => i.HomeLocationId).OfType<int>().ToList();
                    // Rows with no location id also count as off their home location.
                    query = query.Where(i => !i.LocationId.HasValue ||
                                             !itemHomeIds.Contains(i.LocationId.Value));
                    break;
            }

            // Area filtering wins over zone filtering; when both flags are set, the zone ids are
            // ignored.
            if (data.FilterToAreas)
            {
                query = query.Where(i => i.Location != null && i.Location.AreaId != null &&
                                                                data.AreaIds.Contains((int)i.Location.AreaId));
            }
            else if (data.FilterToZones)
            {
                query = query.Where(i => i.Location.ZoneId != null && data.ZoneIds.Contains((int)i.Location.ZoneId));
            }

            // Each strategy groups rows by item master id and orders every group, so callers can
            // deplete rows in array order.
            switch (data.DepleteStrategy)
            {
                // The row with the most quantity comes first, so replenishment draws the fewest
                // rows.
                case ReplenBackstockDepletionStrategy.LargestQuantity:
                    return await query
                        .GroupBy(i => i.ItemMasterId)
                        .Select(g => new
                        {
                            Key = g.Key,
                            Inventory = g.OrderByDescending(i => i.Quantity).ToArray()
                        })
                        .ToDictionaryAsync(g => g.Key, g => g.Inventory)
                        .ConfigureAwait(false);
                case ReplenBackstockDepletionStrategy.OldestUnit:
                    return await query
                        .GroupBy(i => i.ItemMasterId)
                        .Select(g => new
                        {
                            Key = g.Key,
                            Inventory = g.OrderBy(i => i.CreateDateTime).ToArray()
                        })
                        .ToDictionaryAsync(g => g.Key, g => g.Inventory)
                        .ConfigureAwait(false);
                // Rows without a lot are left out of the group, since they have no expiration date
                // to sort by.
                case ReplenBackstockDepletionStrategy.OldestLot:
                    return await query
                        .GroupBy(i => i.ItemMasterId)
                        .Select(g => new
                        {
                            Key = g.Key,
                            Inventory = g.Where(i => i.Lot != null).OrderBy(i => i.Lot.ExpirationDate).ToArray()
                        })
                        .ToDictionaryAsync(g => g.Key, g => g.Inventory)
                        .ConfigureAwait(false);
                // An unknown strategy returns an empty dictionary without running the query.
                default:
                    return new Dictionary<int, Inventory[]>();
            }
        }
    }
}
