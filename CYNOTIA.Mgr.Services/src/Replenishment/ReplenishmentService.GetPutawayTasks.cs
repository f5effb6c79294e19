/*
 * Builds putaway tasks for the inventory held in a scanned replenish-type location. It checks the
 * settings, the user and the user's group, then finds the location by a case-insensitive name
 * match and loads its inventory with lot, location, zone and item data. When the user's group
 * restricts by zone and the user has zones, only inventory in those zones is loaded. Each loaded
 * row becomes a ReplenishmentTask for GetAggregateNeedDataAsync, whose open-order and available
 * sums feed GetNeed for every returned task.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using CYNOTIA.Mgr.Services.Replenishment;

namespace CYNOTIA.Mgr.Services.Replenishment
{
    public partial class ReplenishmentService : IReplenishmentService
    {
        /// <summary>
        /// Checks run in a fixed order: settings, user, user group, location, then location type.
        /// The first failure is returned as an ErrorOr error, and no inventory is queried.
        /// </summary>
        public async Task<ErrorOr<IEnumerable<ReplenPutawayTask>>> GetPutawayTasksAsync(GetPutawayTasks data)
        {
            var settings = await appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (settings is null)
                return ReplenishmentErrors.AppSettingsNotResolved;

            var user = await userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
            if (user is null)
                return ReplenishmentErrors.UserNotFound;
            // This check must come first because the zone restriction below reads
            // UserGroup.ReplenPutSettings without a null check.
            if (user.UserGroup is null)
                return ReplenishmentErrors.UserGroupMissing;

            // The caller's data object is changed in place. The query below uppercases both sides,
            // so the name match ignores case.
            data.LocationName = data.LocationName.NormalizeScan();

            var location = await dbContext.Locations
                .AsNoTracking()
                .FirstOrDefaultAsync(l => l.Name.ToUpper() == data.LocationName.ToUpper())
                .ConfigureAwait(false);

            if (location is null)
                return ReplenishmentErrors.LocationNotFound;

            // A location that exists but is not a Replenish location is rejected, even if it holds
            // inventory.
            if (location.LocType != LocationType.Replenish)
            {
                return ReplenishmentErrors.LocationNotReplenishType;
            }

            //Get Inventory to be replenished
            var query = dbContext.Inventories
                .Include(i => i.Lot)
                .Include(i => i.Location)
                .Include(i => i.Location).ThenInclude(l => l.Zone)
                .Include(i => i.ItemMaster)
                .Include(i => i.ItemMaster)
                .ThenInclude(im => im!.ItemAliases)
                .Include(i => i.ItemMaster)
                .ThenInclude(im => im!.ItemMetadataList)
                .Include(i => i.ItemMaster).ThenInclude(im => im!.HomeLocation)
                .Include(i => i.ItemMaster).ThenInclude(im => im!.ReplenishmentZone)
                .Where(i => i.LocationId == location.Id);

            //Get the zone ids for the user and apply to query.
            //This keeps 1 user replenning for 1 zone.
            IEnumerable<int> userZoneIds = [];
            var restrictByZone = user.UserGroup!.ReplenPutSettings.RestrictReplenPutByZone;
            if (restrictByZone)
            {
                userZoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);
                // If the user has no zones, no filter is applied, so every row in the location is
                // returned even though restriction is on.
                if (userZoneIds.Any())
                {
                    // When filtering, rows whose location has no zone are left out.
                    query = query.Where(q => q.Location != null && q.Location.ZoneId != null && userZoneIds.Contains((int)q.Location.ZoneId));
                }
            }

            //Convert queryable to list. (This executes the query.)
            var putAwayList = await query.AsSplitQuery().ToListAsync().ConfigureAwait(false);
            // One task per inventory row, so two rows of the same item produce two tasks with the
            // same ItemMasterId.
            var tasks = new List<ReplenishmentTask>();
            foreach (var pa in putAwayList)
            {
                tasks.Add(new ReplenishmentTask()
                {
                    InventoryNeedCalculationType = settings!.ReplenInventoryNeedCalculationType,
                    ItemMaster = pa.ItemMaster,
                    ItemMasterId = pa.ItemMasterId
                });
            }

            // RestrictByZone is passed as true only when a zone filter was actually applied, so
            // the sums match the inventory query.
            var aggregateData = await GetAggregateNeedDataAsync(new GetAggregateNeedData
            {
                RestrictByZone = restrictByZone && userZoneIds.Any(),
                UserZoneIds = userZoneIds
            }, tasks).ConfigureAwait(false);

            //Do calculation
            var returnList = new List<ReplenPutawayTask>();
            foreach (var inv in putAwayList)
            {
                // Rows with no item master get min and max of 0.
                var min = inv.ItemMaster?.PickfaceMinQuantity ?? 0;
                var max = inv.ItemMaster?.PickfaceMaxQuantity ?? 0;
                var openOrderQty = 0;
                // An item missing from either dictionary counts as 0. For example, min 10, max 50,
                // no open orders and 5 available become GetNeed(10, 50, 5, 0).
                if (aggregateData.OpenOrderSums.TryGetValue(inv.ItemMasterId, out var orderQty))
                {
                    openOrderQty = orderQty;
                }
                var availableQty = 0;
                if (aggregateData.AvailableInventorySums.TryGetValue(inv.ItemMasterId, out var qty))
                {
                    availableQty = qty.AvailableQuantity;
                }

                // Need is computed per row from item-level sums, so rows that share an item get
                // the same NeededQuantity.
                var need = GetNeed(min, max, availableQty, openOrderQty);

                // Lot fields fall back to 0 or an empty string when a row has no lot. A null
                // expiration date formats to an empty string. ItemAliases is a lazy projection and
                // is null when the item master is missing.
                returnList.Add(new ReplenPutawayTask
                {
                    Id = inv.Id,
                    Quantity = inv.Quantity,
                    Lot = new ReplenInventoryLot
                    {
                        Id = inv.Lot?.Id ?? 0,
                        LotNumber = inv.Lot?.LotNumber ?? string.Empty,
                        ItemQuantity = inv.Lot is not null ? inv.Quantity : 0, //If inventory has a lot then send the quantity
                        LotExpirationDateTime = $"{inv.Lot?.ExpirationDate: MM/dd/yyyy}",
                        LotCreatedDateTime = inv.Lot?.CreatedDateTime.ToString("MM/dd/yyyy") ?? string.Empty,
                    },
                    RequireLotNumber = inv.ItemMaster?.RequireLotNumber ?? false,
                    LocationId = inv.LocationId ?? 0,
                    LocationName = inv.Location?.Name ?? string.Empty,
                    LocationPickSeq = inv.Location?.PickSequence ?? 0,
                    LocationZone = inv.Location?.Zone?.Name ?? string.Empty,
                    HomeLocation = inv.ItemMaster?.HomeLocation?.Name ?? string.Empty,
                    ItemId = inv.ItemMasterId,
                    ItemNumber = inv.ItemMaster?.ItemNumber ?? string.Empty,
                    ItemDesc = inv.ItemMaster?.ItemDescription ?? string.Empty,
                    ItemReplenZone = inv.ItemMaster?.ReplenishmentZone?.Name ?? string.Empty,
                    ItemCaseQuantity = inv.ItemMaster?.CaseQuantity,
                    ItemImageUrl = inv.ItemMaster?.ImageUrl ?? string.Empty,
                    NeededQuantity = need,
                    OpenOrderQuantity = openOrderQty,
                    ItemAliases = inv.ItemMaster?.ItemAliases.Select(al => new Shared.Models.FlatItemAlias
                    {
                        Id = al.Id,
                        ItemId = inv.ItemMasterId,
                        Value = al.Value
                    }),
                    CreatedDate = inv.CreateDateTime.ToString(),
                });

            }

            // The list is implicitly wrapped as a successful ErrorOr result.
            return returnList;
        }
    }
}
