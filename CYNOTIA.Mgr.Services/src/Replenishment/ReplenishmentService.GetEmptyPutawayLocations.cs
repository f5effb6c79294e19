/*
 * Suggests up to five empty pick locations for a replenishment put-away, after confirming that app
 * settings, the requesting user and that user's group all resolve. The selection type sets the
 * reference point: Home and Zone load the item's home-location pick sequence and replenishment
 * zone, while Proximity loads the pick sequence of the named origin location. A single shared
 * query keeps empty pick locations other than the unknown location, and can narrow them to the
 * user's zones. Zone selection then filters to the item's zone; every other type ranks by
 * pick-sequence distance.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Replenishment.Enums;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment;

/// <summary>
/// Service for replenishment put away operations.
/// </summary>
public partial class ReplenishmentService : IReplenishmentService
{
    // 02. Use drop-down to select from available put away locations
    public async Task<ErrorOr<IEnumerable<ReplenPutawaySuggestedLocation>>> GetEmptyPutawayLocationsAsync(
        GetEmptyPutawayLocations data)
    {
        var settings = await appSettingsService.GetSettingsAsync()
            .ConfigureAwait(false);

        if (settings == null)
        {
            return ReplenishmentErrors.AppSettingsNotResolved;
        }

        var fmrUser = await userService.GetUserByIdAsync(data.UserId)
            .ConfigureAwait(false);

        if (fmrUser == null)
        {
            return ReplenishmentErrors.UserNotFound;
        }

        // The group must exist because its ReplenPutSettings are read further down to decide zone
        // restriction.
        if (fmrUser.UserGroup == null)
        {
            return ReplenishmentErrors.UserGroupMissing;
        }

        // Determine origin's pick sequence
        var originLocationPickSequence = 0;
        int? zoneId = null;

        if (data.SelectionType is ReplenPutawayEmptyLocationSelectionType.Home ||
                data.SelectionType is ReplenPutawayEmptyLocationSelectionType.Zone)
        {
            var item = await dbContext.ItemMasters
                .Include(im => im.HomeLocation)
                .FirstOrDefaultAsync(i => i.Id == data.ItemId)
                .ConfigureAwait(false);

            if (item == null)
            {
                return ReplenishmentErrors.ItemNotFound;
            }

            // Only Home needs a home location; Zone proceeds without one, relying on the item's
            // replenishment zone instead.
            if (data.SelectionType is ReplenPutawayEmptyLocationSelectionType.Home &&
                !item.HomeLocationId.HasValue)
            {
                return ReplenishmentErrors.ItemHomeLocationMissing;
            }

            // Without a home location the sequence falls back to 0; the Zone path never uses it
            // for ranking.
            originLocationPickSequence = item.HomeLocation?.PickSequence ?? 0;
            zoneId = item.ReplenishmentZoneId;
        }

        if (data.SelectionType == ReplenPutawayEmptyLocationSelectionType.Proximity)
        {
            var originLocation = await dbContext.Locations
                .FirstOrDefaultAsync(l => l.Name == data.OriginLocation)
                .ConfigureAwait(false);

            if (originLocation == null)
            {
                return ReplenishmentErrors.OriginLocationNotFound;
            }

            originLocationPickSequence = originLocation.PickSequence;
        }

        var unknownId = await locationService.GetUnknownLocationIdAsync()
            .ConfigureAwait(false);

        // Only empty Pick locations qualify, and the unknown location is never offered even
        // when empty.
        var query = dbContext.Locations.Where(l =>
                (l.Inventories == null ||
                l.Inventories.Count == 0) &&
                l.LocType == LocationType.Pick &&
                l.Id != unknownId);

        IEnumerable<int> restrictedZoneIds = Array.Empty<int>();

        // When restriction is on but the user has no zones, no zone filter is added, so locations
        // in any zone stay eligible.
        if (fmrUser.UserGroup.ReplenPutSettings.RestrictReplenPutByZone)
        {
            restrictedZoneIds = await userService.GetUserZoneIdsAsync(fmrUser.Id)
                .ConfigureAwait(false);

            if (restrictedZoneIds.Any())
            {
                query = query.Where(q =>
                    q.ZoneId != null &&
                    restrictedZoneIds.Contains(q.ZoneId.Value));
            }
        }

        // Example: with origin sequence 100, empty locations at 95, 110 and 102 get distances 5,
        // 10 and 2, ranking 102, 95, 110.
        if (data.SelectionType != ReplenPutawayEmptyLocationSelectionType.Zone)
        {
            // Every matching location is loaded and sorted before the first five are kept in
            // memory.
            var emptyLocationIds = await query
                .Select(l => new
                {
                    LocationId = l.Id,
                    Proximity = Math.Abs(l.PickSequence - originLocationPickSequence),
                })
                .OrderBy(l => l.Proximity)
                .ToListAsync()
                .ConfigureAwait(false);

            var emptyLocationIdsTake = emptyLocationIds
                .Select(l => l.LocationId)
                .Take(5);

            // The five ids are fetched again by membership, so the returned list follows database
            // order rather than distance order; quantity is 0 and lots are empty because only
            // empty locations qualify.
            var result = await dbContext.Locations
                .Where(l => emptyLocationIdsTake.Contains(l.Id))
                .Select(l => new ReplenPutawaySuggestedLocation()
                {
                    Id = l.Id,
                    Type = 3,
                    Name = l.Name,
                    PickSeq = l.PickSequence,
                    Zone = l.Zone != null ? (l.Zone.Name ?? string.Empty) : string.Empty,
                    Quantity = 0,
                    Lots = new List<ReplenInventoryLot>(),
                })
                .ToListAsync()
                .ConfigureAwait(false);

            return result;
        }

        // Zone selection for an item without a replenishment zone reports the
        // missing-home-location error.
        if (zoneId == null)
        {
            return ReplenishmentErrors.ItemHomeLocationMissing;
        }

        // The zone path takes the first five matches with no ordering applied.
        var zoneLocations = await query
            .Where(l => l.ZoneId == zoneId)
            .Select(l => new ReplenPutawaySuggestedLocation()
            {
                Id = l.Id,
                Type = 3,
                Name = l.Name,
                PickSeq = l.PickSequence,
                Zone = l.Zone != null ? (l.Zone.Name ?? string.Empty) : string.Empty,
                Quantity = 0,
                Lots = new List<ReplenInventoryLot>(),
            })
            .Take(5)
            .ToListAsync()
            .ConfigureAwait(false);

        return zoneLocations;

    }
}
