/*
 * Builds the replenishment putaway tasks for one replenishment location, as seen by one user. It
 * checks in turn that app settings exist, that the user exists and has a user group, and that the
 * named location exists and is a replenishment location, returning an ErrorOr error at the first
 * failure. It then loads the inventory records at that location, narrowed to the user's areas when
 * the group requires it. GetAggregateNeedDataAsync supplies per-item open order and available
 * inventory totals, and GetNeed turns them into each task's needed quantity.
 */
using Microsoft.EntityFrameworkCore;

using ErrorOr;

using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.Mappers;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    public async Task<ErrorOr<IEnumerable<LegacyReplenPutawayTask>>> GetReplenishmentItems(LegacyGetPutawayTasks data)
    {
        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (appSettings == null)
        {
            return Error.NotFound("General.NotFound", "Could not resolve app settings.");
        }

        var user = await _userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
        if (user == null)
        {
            return Error.NotFound("General.NotFound", "Could not find user.");
        }

        if (user.UserGroup == null)
        {
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");
        }

        // Case is ignored by upper-casing both sides; if several names differ only by case,
        // FirstOrDefault takes just one of them.
        var location = await _db.Locations.AsNoTracking().FirstOrDefaultAsync(
            l => l.Name.ToUpper() == data.LocationName.ToUpper()).ConfigureAwait(false);
        if (location == null)
        {
            return Error.NotFound("General.NotFound", "Location not found");
        }

        if (location.LocType != LocationType.Replenish)
        {
            return Error.Conflict("General.Conflict", "Location is not a replenishment location");
        }

        // This only builds the query; nothing runs until ToListAsync. ItemMaster is included again
        // before each ThenInclude so that each one loads a different navigation of the item.
        var inv = _db.Inventories
            .Include(i => i.Lot)
            .Include(i => i.Location)
            .Include(i => i.Location)
                .ThenInclude(l => l.Zone)
            .Include(i => i.ItemMaster)
            .Include(i => i.ItemMaster)
                .ThenInclude(im => im.ItemAliases)
            .Include(i => i.ItemMaster)
                .ThenInclude(im => im.ItemMetadataList)
            .Include(i => i.ItemMaster)
                .ThenInclude(im => im.HomeLocation)
            .Include(i => i.ItemMaster)
                .ThenInclude(im => im.ReplenishmentZone)
            .Where(i => i.LocationId == location!.Id);

        // Stays empty when area restriction is off, and is passed on to the need aggregation in
        // either case.
        IEnumerable<int> userAreaIds = Array.Empty<int>();
        var restrictByArea = user!.UserGroup!.ReplenPutSettings.RestrictReplenPutByArea;

        // Any value other than true skips area filtering entirely.
        if (restrictByArea == true)
        {
            userAreaIds = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);

            // A restricted user with no areas gets an error rather than an empty list.
            if (userAreaIds!.Count() > 0)
            {
                // When restricted, inventory whose location has no area is excluded along with
                // inventory in areas outside the user's list.
                inv = inv.Where(q =>
                    q.Location != null && q.Location.AreaId != null &&
                    userAreaIds!.Contains((int)q.Location.AreaId!)
                );
            }
            else
            {
                return Error.Conflict("General.Conflict",
                    "Replen put is restricted by area and the user does not belong to any areas.");
            }
        }

        // AsSplitQuery loads the included navigations in separate queries instead of one wide
        // join.
        var inventories = await inv.AsSplitQuery().ToListAsync().ConfigureAwait(false);

        // One need task per inventory record, so an item held in several records at this location
        // produces several tasks sharing one ItemMasterId.
        var tasks = new List<ReplenishmentTask>();
        foreach (var i in inventories)
        {
            tasks.Add(new ReplenishmentTask()
            {
                InventoryNeedCalculationType = appSettings!.ReplenInventoryNeedCalculationType,
                ItemMaster = i.ItemMaster,
                ItemMasterId = i.ItemMasterId
            });
        }

        // The same area restriction is passed so the totals match the user's scope; the results
        // are dictionaries keyed by item master id.
        var needData 
            = await GetAggregateNeedDataAsync(new GetAggregateNeedData() {
                    RestrictByArea = restrictByArea,
                    UserAreaIds = userAreaIds
                }, 
                tasks).ConfigureAwait(false);

        var results = new List<LegacyReplenPutawayTask>();
        foreach (var inv2 in inventories)
        {
            int min = 0;
            int max = 0;

            
            // The Area calculation type uses the item's area min and max; any other type uses the
            // pickface min and max. A missing item master gives 0 for both.
            if (appSettings.ReplenInventoryNeedCalculationType == ReplenInventoryNeedCalculationType.Area)
            {
                min = inv2.ItemMaster?.AreaMinQuantity ?? 0;
                max = inv2.ItemMaster?.AreaMaxQuantity ?? 0;
            }
            else 
            {
                min = inv2.ItemMaster?.PickfaceMinQuantity ?? 0;
                max = inv2.ItemMaster?.PickfaceMaxQuantity ?? 0;
            }

            // Items missing from either dictionary count as zero open orders or zero available
            // quantity.
            int open = 0;
            if (needData.OpenOrderSums.ContainsKey(inv2.ItemMasterId))
            {
                open = needData.OpenOrderSums[inv2.ItemMasterId];
            }

            int inventoryQuantity = 0;
            if (needData.AvailableInventorySums.ContainsKey(inv2.ItemMasterId))
            {
                inventoryQuantity = needData.AvailableInventorySums[inv2.ItemMasterId].AvailableQuantity;
            }

            // Every record of the same item gets the same min, max and totals, so its needed
            // quantity repeats across those records.
            int calcNeed = GetNeed(min, max, inventoryQuantity, open);

            // Without a lot, the lot Id and ItemQty are 0 and the lot text fields are empty; with
            // a lot, ItemQty equals the record's quantity.
            results.Add(new LegacyReplenPutawayTask()
            {
                Id = inv2.Id,
                Qty = inv2.Quantity,
                Lot = new LegacyReplenServiceLot
                {
                    Id = inv2.Lot?.Id ?? 0,
                    LotNumber = inv2.Lot?.LotNumber ?? string.Empty,
                    ItemQty = inv2.Lot == null ? 0 : inv2.Quantity,
                    LotExpirationDateTime = $"{inv2.Lot?.ExpirationDate: MM/dd/yyyy}",
                    LotCreatedDateTime = (inv2.Lot?.CreatedDateTime.ToString("MM/dd/yyyy") ?? string.Empty)
                },
                RequireLotNumber = inv2.ItemMaster?.RequireLotNumber ?? false,
                LocationId = inv2.LocationId.GetValueOrDefault(),
                LocationName = inv2.Location?.Name ?? string.Empty,
                LocationPickSeq = inv2.Location?.PickSequence ?? 0,
                LocationZone = inv2.Location?.Zone?.Name ?? string.Empty,
                HomeLocation = inv2.ItemMaster?.HomeLocation?.Name ?? string.Empty,
                ItemId = inv2.ItemMasterId,
                ItemNumber = inv2.ItemMaster?.ItemNumber ?? string.Empty,
                ItemDesc = inv2.ItemMaster?.ItemDescription ?? string.Empty,
                ItemReplenZone = inv2.ItemMaster?.ReplenishmentZone?.Name ?? string.Empty,
                ItemImageUrl = inv2.ItemMaster?.ImageUrl ?? string.Empty,
                ItemCaseQty = inv2.ItemMaster?.CaseQuantity,
                NeededQty = calcNeed,
                OpenOrderQty = open,
                ItemAliases = inv2.ItemMaster?.ItemAliases.Select(a => a.ToFlatItemAlias()),
                CreatedDate = inv2.CreateDateTime.ToString()
            });
        }

        // Tasks follow the order the query returned the inventory. A location with no matching
        // inventory yields an empty list, not an error.
        return results;
    }
}
