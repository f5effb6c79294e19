/*
 * Lists the back-stock and reserve inventory for one item number, so a user can choose a different
 * location to replenish from. The user and their group are checked first. An inventory query is
 * then built and not yet run: it is narrowed to the user's zones when the group requires that, and
 * sorted by the app-wide depletion strategy. It runs once, when it is projected into result rows.
 * Each row then gets its own query for the lots stored at its location.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment
{
    public partial class ReplenishmentService : IReplenishmentService
    {
        /// <summary>
        /// Returns an error if the user, the user's group or the app settings cannot be found.
        /// Otherwise it returns a list, which may be empty.
        /// </summary>
        public async Task<ErrorOr<IEnumerable<ReplenLocationOverrideInventory>>>
            GetLocationOverrideInventoryAsync(GetLocationOverrideInventoryData data)
        {
            User? user = await userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);

            if (user == null)
                return ReplenishmentErrors.UserNotFound;

            if (user.UserGroup == null)
                return ReplenishmentErrors.UserGroupMissing;

            var availableLocationOverrideInventory = dbContext.Inventories
                .AsNoTracking()
                .Include(inv => inv.Lot)
                .Include(inv => inv.Location)
                .ThenInclude(l => l.Zone)
                .Where(inv =>
                    inv.ItemMaster.ItemNumber == data.ItemNumber &&
                    inv.Location != null &&
                    (inv.Location.LocType == LocationType.BackStock || inv.Location.LocType == LocationType.Reserve));

            // If the user is assigned no zones, no zone filter is applied and inventory from every
            // zone stays in the list. When the filter does apply, locations with no zone are
            // dropped.
            if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByZone)
            {
                var validZoneIds = await dbContext.UserZones
                    .AsNoTracking()
                    .Where(u => u.UserId == data.UserId)
                    .Select(u => u.ZoneId)
                    .ToListAsync()
                    .ConfigureAwait(false);

                if (validZoneIds.Count > 0)
                {
                    availableLocationOverrideInventory = availableLocationOverrideInventory.Where(i =>
                        i.Location != null && i.Location.ZoneId != null && validZoneIds.Contains((int)i.Location.ZoneId));
                }
            }

            var appSettings = await appSettingsService.GetSettingsAsync().ConfigureAwait(false);

            if (appSettings == null)
                return ReplenishmentErrors.AppSettingsNotResolved;

            // A strategy that matches none of these cases leaves the query unsorted, so the row
            // order is whatever the database returns.
            switch (appSettings.ReplenBackstockDepletionStrategy)
            {
                case ReplenBackstockDepletionStrategy.MinQuantity:
                    availableLocationOverrideInventory = availableLocationOverrideInventory.OrderBy(i => i.Quantity);
                    break;

                case ReplenBackstockDepletionStrategy.AgeOfInventory:
                    availableLocationOverrideInventory = availableLocationOverrideInventory
                        .OrderBy(i => i.CreateDateTime);
                    break;

                // Inventory with no lot, or a lot with no expiration date, sorts on a null key.
                // Where those rows land depends on the database.
                case ReplenBackstockDepletionStrategy.LotExpiration:
                    availableLocationOverrideInventory = availableLocationOverrideInventory
                        .OrderBy(i => i.Lot!.ExpirationDate);
                    break;
            }

            // The earlier filter already removes inventory with no location, so the empty and zero
            // fallbacks for location fields are never used. CreatedDate comes from the lot's
            // creation time, not the inventory's, and is blank when there is no lot.
            var locationOverrideInventory = await availableLocationOverrideInventory
                .Select(i => new ReplenLocationOverrideInventory
                {
                    Id = i.Id,
                    LocationId = i.LocationId,
                    LocationName = i.Location == null ? "" : i.Location.Name,
                    LocationPickSeq = i.Location == null ? 0 : i.Location.PickSequence,
                    LocationType = i.Location == null ? 0 : (int)i.Location.LocType,
                    LocationZone = i.Location == null ? "" : i.Location.Zone == null ? "" : i.Location.Zone.Name ?? string.Empty,
                    LocationQuantity = i.Quantity,
                    CreatedDate = i.Lot != null ? i.Lot.CreatedDateTime.ToString("MM/dd/yyyy") : string.Empty,
                    LotNumber = i.Lot == null ? "" : i.Lot.LotNumber,
                    LotExpirationDate = i.Lot != null && i.Lot.ExpirationDate != null
                        ? $"{i.Lot.ExpirationDate: MM/dd/yyyy}"
                        : String.Empty,
                })
                .ToListAsync()
                .ConfigureAwait(false);

            // Runs one extra query per result row. The query collects every lot-bearing inventory
            // record of the same item at that row's location. Rows that share a location therefore
            // get identical lot lists.
            foreach (var item in locationOverrideInventory)
            {
                item.AvailableLots = await dbContext.Inventories
                    .Where(i => i.ItemMaster.ItemNumber ==
                            data.ItemNumber
                            && i.LocationId == item.LocationId
                            && i.LotId != null)
                    .Select(i => new ReplenInventoryLot
                    {
                        Id = i.LotId ?? 0,
                        ItemQuantity = i.Quantity,
                        LotNumber = i.Lot != null ? i.Lot.LotNumber : String.Empty,
                        LotExpirationDateTime = i.Lot != null
                            ? $"{i.Lot.ExpirationDate: MM/dd/yyyy}"
                            : String.Empty,
                        LotCreatedDateTime = i.Lot != null
                            ? i.Lot.CreatedDateTime.ToString("MM/dd/yyyy")
                            : String.Empty,
                    })
                    .ToListAsync()
                    .ConfigureAwait(false);
            }

            // The list converts implicitly into the success value of the ErrorOr result.
            return locationOverrideInventory;
        }
    }
}
