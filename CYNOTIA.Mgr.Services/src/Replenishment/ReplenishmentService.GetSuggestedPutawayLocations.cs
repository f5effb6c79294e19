/*
 * Builds the list of existing storage locations that already hold an item, as putaway suggestions
 * for replenishment. It loads the app settings, the user, the user's group and the item master,
 * and returns an error if any of them is missing. It then finds the distinct pick, reserve and
 * back-stock locations holding the item and drops the unknown location. If the user's group
 * restricts by zone, it keeps only locations in the user's zones. Each remaining location becomes
 * one suggestion with the item's quantity, earliest stocked time and lots.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Replenishment.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.PickTicketLines;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using CYNOTIA.Mgr.Services.Users;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace CYNOTIA.Mgr.Services.Replenishment;

public partial class ReplenishmentService(
    ManagerContext dbContext,
    IAppSettingsService appSettingsService,
    IUserService userService,
    ILocationService locationService,
    IInventoryService inventoryService,
    IPickTicketLineService pickTicketLineService
    ) : IReplenishmentService
{
    public async Task<ErrorOr<IEnumerable<ReplenPutawaySuggestedLocation>>> GetSuggestedPutawayLocationsAsync(GetSuggestedPutawayLocations data)
    {
            var appSettings = await appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (appSettings == null)
                return ReplenishmentErrors.AppSettingsNotResolved;

            var user = await userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
            if (user == null)
            {
                return ReplenishmentErrors.UserNotFound;
            }
            // The user group carries the replenishment and putaway settings read below, so a user
            // without a group gets an error before any inventory is queried.
            var userWithReplenPutSettings = user.UserGroup;

            if (userWithReplenPutSettings == null)
                return ReplenishmentErrors.UserGroupMissing;

            var itemMaster = await dbContext.ItemMasters
            .AsNoTracking()
            .Include(im => im.HomeLocation)
                .ThenInclude(l => l!.Zone)
            .Include(im => im.DedicatedLocations)
                .ThenInclude(l => l.Zone)
            .AsSplitQuery()
            .FirstOrDefaultAsync(i => i.Id == data.ItemId)
            .ConfigureAwait(false);

            if (itemMaster == null)
                return ReplenishmentErrors.ItemNotFound;

            // The unknown location's id is excluded from the location query below, so stock
            // recorded there is never suggested.
            var unknownLocationId = await locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
            var suggestedLocations = new List<ReplenPutawaySuggestedLocation>();

            // Get inventory locations with same item
            var inventoryLocations = await dbContext.Inventories
                .AsNoTracking()
                .Where(i => i.ItemMasterId == itemMaster.Id
                    && i.Location != null
                    && (i.Location.LocType == LocationType.Pick
                        || i.Location.LocType == LocationType.Reserve
                        || i.Location.LocType == LocationType.BackStock))
                .Select(i => i.LocationId)
                .Distinct()
                .ToListAsync()
                .ConfigureAwait(false);

            // Build unified location query
            var locationsQuery = dbContext.Locations
            .Include(l => l.Zone)
            .Include(l => l.Inventories)!
                .ThenInclude(inv => inv.Lot)
            .Where(l => inventoryLocations.Contains(l.Id) && l.Id != unknownLocationId);

            // IF ZONE RESTRICTIONS SET for WORK ZONE SOME
            // QUERY NEEDS TO BE WHERE USER IS ASSIGNED

            IEnumerable<int> restrictedZoneIds = Array.Empty<int>();

            // The zone filter applies only when the group restricts by zone and the user has at
            // least one zone; with the restriction on but no zones assigned, every location is
            // kept. When the filter applies, locations with no zone are dropped.
            if(userWithReplenPutSettings.ReplenPutSettings.RestrictReplenPutByZone)
            {
                restrictedZoneIds = await userService.GetUserZoneIdsAsync(user.Id)
                                        .ConfigureAwait(false);

                if (restrictedZoneIds.Any())
                {
                    locationsQuery = locationsQuery
                        .Where(q => q.ZoneId != null
                                    && restrictedZoneIds.Contains(q.ZoneId.Value));
                }
            }

            // STOP ZONE RESTRICTION

            var locations = await locationsQuery
                .ToListAsync()
                .ConfigureAwait(false);

            foreach (var location in locations)
            {
                // A location's inventories can include other items, so they are narrowed to this
                // item. The quantity, date and lots below come only from these rows.
                var itemInventories = location.Inventories?
                    .Where(inv => inv.ItemMasterId == itemMaster.Id)
                    .ToList();

                // Takes the earliest creation time among rows with a positive quantity. The
                // nullable cast makes Min return null rather than throw when no row qualifies, so
                // rows with quantities 0 and 0 give an empty date string.
                var createdAt = itemInventories?
                    .Where(inv => inv.Quantity > 0)
                    .Min(inv => (DateTime?)inv.CreateDateTime);

                // Quantity sums every row for this item, including rows with zero quantity; rows
                // of 5 and 3 give 8. Each row becomes one lot entry, with Id 0 and empty strings
                // when the row has no lot.
                suggestedLocations.Add(new ReplenPutawaySuggestedLocation
                {
                    Id = location.Id,
                    Type = (int)ReplenPutawayLocationType.Existing,
                    LocationType = (int)location.LocType,
                    Name = location.Name,
                    PickSeq = location.PickSequence,
                    Zone = location.Zone?.Name ?? string.Empty,
                    Quantity = itemInventories?.Sum(inv => inv.Quantity) ?? 0,
                    CreatedDateTimeString = createdAt?.ToString("yyyy-MM-ddTHH:mm:ssZ") ?? string.Empty,
                    Lots = [.. itemInventories?.Select(inv => new ReplenInventoryLot
                    {
                        Id = inv.Lot?.Id ?? 0,
                        LotNumber = inv.Lot?.LotNumber ?? string.Empty,
                        LotExpirationDateTime = inv.Lot?.ExpirationDate?.ToString("MM/dd/yyyy") ?? string.Empty,
                        ItemQuantity = inv.Quantity,
                    }) ?? []]
                });
            }

            // When the item is stocked at no eligible location, an empty list is returned rather
            // than an error.
            return suggestedLocations;
    }
}
