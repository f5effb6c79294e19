using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Replenishment;
using CYNOTIA.Mgr.Services.Replenishment.Enums;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment
{
    public partial class ReplenishmentService : IReplenishmentService
    {
        /// <summary>
        /// Builds one putaway suggestion per candidate location for the item; an unresolved
        /// setting, user, user group or item stops early with the matching error.
        /// </summary>
        public async Task<ErrorOr<IEnumerable<ReplenPutawaySuggestedLocation>>> GetAllSuggestedPutawayLocationsAsync(GetSuggestedPutawayLocations data)
        {
            // a. Check if app settings are resolved, if not return error
            var appSettings = await appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (appSettings == null)
                return ReplenishmentErrors.AppSettingsNotResolved;

            // b. Get the user from the data, if user is not found, return error
            var user = await userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
            if (user == null)
                return ReplenishmentErrors.UserNotFound;

            // c. Check if the user has a user group assigned, if not return error
            if (user.UserGroup == null)
                return ReplenishmentErrors.UserGroupMissing;

            // d. First fetch the item master by id, if not found return error
            var item = await dbContext.ItemMasters.AsNoTracking()
                                                    .Include(im => im.HomeLocation)
                                                        .ThenInclude(l => l.Zone)
                                                    .Include(im => im.DedicatedLocations)
                                                        .ThenInclude(l => l.Zone)
                                                    .AsSplitQuery()
                                                    .FirstOrDefaultAsync(i => i.Id == data.ItemId)
                                                    .ConfigureAwait(false);

            if (item == null)
                return ReplenishmentErrors.ItemNotFound;

            // e. Get the "unknown" locationId
            var unknownLocationId = await locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

            var resultErrors = new List<ReplenPutawaySuggestedLocation>();

            // **Step 2**: Get the ids of the locations that already hold inventory of this item
            var query = dbContext.Inventories.AsNoTracking()
                                                .Where(i => i.ItemMasterId == item.Id
                                                            && i.Location != null
                                                            && i.Location.LocType == LocationType.Pick);

            // Only Pick locations that hold this item are gathered; home, preferred and
            // dedicated ids are appended below whatever their type.
            List<int?> locationIds = await query.Select(i =>  i.LocationId)
                                                .Distinct()
                                                .ToListAsync()
                                                .ConfigureAwait(false);

            // Add the item's home, preferred and dedicated locations
            if (item.HomeLocationId != null && locationIds.Contains((int)item.HomeLocationId) == false)
                locationIds.Add((int)item.HomeLocationId);

            // The Contains checks keep each id once, so a location that is both home and preferred
            // gives a single suggestion.
            if (item.PreferredPutawayLocationId != null && locationIds.Contains((int)item.PreferredPutawayLocationId) == false)
                locationIds.Add((int)item.PreferredPutawayLocationId);

            var dedicatedLocationIds = item.DedicatedLocations?.Select(l => l.Id).Distinct().ToList();
            // Null or empty dedicated lists add nothing; Distinct guards against a location listed
            // twice.
            if (dedicatedLocationIds is not null && dedicatedLocationIds.Count > 0)
            {
                foreach (int locationId in dedicatedLocationIds)
                {
                    if (locationIds.Contains(locationId) == false)
                        locationIds.Add(locationId);
                }
            }

            // 3. Composite priorities
            // Fetch candidate locations with their current inventories and lots
            var candidateLocations = dbContext.Locations.Include(l => l.Zone)
                                                         .Include(l => l.Inventories)
                                                             .ThenInclude(i => i.Lot)
                                                         .Where(l => locationIds.Contains(l.Id) && l.Id != unknownLocationId);

            IEnumerable<int> restrictedZoneIds = [];
            // Reads ReplenPutSettings from the user group, which is checked for null above.
            if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByZone)
            {
                restrictedZoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);

                if (restrictedZoneIds.Any())
                {
                    // Applied only when the user has at least one zone; with restriction on but no
                    // zones, every candidate stays, and locations without a zone are dropped only
                    // when filtering applies.
                    candidateLocations = candidateLocations.Where(q => q.ZoneId != null
                                                                        && restrictedZoneIds.Contains((int)q.ZoneId));
                }
            }

            // 3. Execution — fetch the candidates and build the suggestions in memory
            var sortedLocations = await candidateLocations.ToListAsync().ConfigureAwait(false);

            // Results follow the order the database returns, since no ordering is applied.
            foreach (CYNOTIA.Mgr.Dom.Entities.Location l in sortedLocations)
            {
                // check priority first
                int? priority = null;

                // Home, dedicated and preferred ids also join the list when they hold no stock, so
                // they appear here with quantity 0 and no lots.
                if (item.HomeLocationId != null && l.Id == item.HomeLocationId)
                    priority = (int)ReplenPutawayLocationType.Home;

                if (dedicatedLocationIds != null && dedicatedLocationIds.Count > 0 && dedicatedLocationIds.Contains(l.Id))
                    priority = (int)ReplenPutawayLocationType.Dedicated;

                // Preferred is checked last, so it overrides dedicated, and dedicated overrides
                // home, whenever a location fills more than one role for the item.
                if (item.PreferredPutawayLocationId != null && l.Id == item.PreferredPutawayLocationId)
                    priority = (int)ReplenPutawayLocationType.PreferredPutaway;

                // Anything matching no role is a location found only through existing inventory.
                if (priority == null)
                    priority = (int)ReplenPutawayLocationType.Existing;

                var itemInventories = l.Inventories?.Where(i => i.ItemMasterId == item.Id).ToList();

                // Get the earliest/ min expiry date from current inventories
                DateTime? minExpiryDate = itemInventories?.Where(i => i.Lot != null && i.Lot.ExpirationDate != null)
                                                        .Select(i => i.Lot?.ExpirationDate).Min();

                // Quantity, lots and expiry cover only this item's rows in the location.
                var locationResult = new ReplenPutawaySuggestedLocation() 
                { 
                    Id = l.Id,    
                    Type = (int)priority,
                    LocationType = (int)l.LocType,
                    Name = l.Name,
                    Zone = l.Zone?.Name ?? string.Empty,
                    PickSeq = l.PickSequence,
                    Quantity = itemInventories?.Sum(i => i.Quantity) ?? 0,
                    CreatedDateTimeString = minExpiryDate?.ToString("yyyy-MM-ddTHH:mm:ssZ") ?? string.Empty,
                    Lots = itemInventories?.Select(i => new ReplenInventoryLot
                    {
                        Id = i.Lot?.Id ?? 0,
                        LotNumber = i.Lot?.LotNumber ?? string.Empty,
                        LotExpirationDateTime = i.Lot?.ExpirationDate?.ToString("MM/dd/yyyy") ?? string.Empty,
                        LotCreatedDateTime = i.Lot?.CreatedDateTime.ToString("MM/dd/yyyy") ?? string.Empty,
                        ItemQuantity = i.Quantity
                    }).ToList() ?? new List<ReplenInventoryLot>(),
                };

                // Despite its name this list collects the suggestions, not errors.
                resultErrors.Add(locationResult);
            }

            return resultErrors;
        }
    }
}
