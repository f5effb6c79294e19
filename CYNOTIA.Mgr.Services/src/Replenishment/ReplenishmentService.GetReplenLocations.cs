/*
 * Builds the list of replenishment locations a user may work, with item and quantity totals for
 * each. It loads the app settings and the user, and returns a typed error early if either is
 * absent or the user has no group. It then queries stocked replenish-type locations, narrows them
 * to the user's zones when the group restricts replenishment puts by zone, and projects every row
 * in one database query.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using System;
using CYNOTIA.Mgr.Dom;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Mgr.Services.Replenishment;

public partial class ReplenishmentService : IReplenishmentService
{
    public async Task<ErrorOr<IEnumerable<ReplenLocation>>> GetReplenLocationsAsync(GetReplenLocations data)
    {
        AppSettings settings = await appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (settings == null)
        {
            return ReplenishmentErrors.AppSettingsNotResolved;
        }

        User? user = await userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
        if (user == null)
        {
            return ReplenishmentErrors.UserNotFound;
        }

        if (user.UserGroup == null)
        {
            return ReplenishmentErrors.UserGroupMissing;
        }

        // start with locations that hold inventory - return only replen locations
        IQueryable<Location> locations = dbContext.Locations
            .Where(l => l.LocType == LocationType.Replenish 
                && l.Inventories != null && l.Inventories.Count > 0);

        IEnumerable<int> restrictedZoneIds = Array.Empty<int>();
        if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByZone)
        {
            restrictedZoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);

            // An empty zone list leaves the query unfiltered, so a restricted user with no
            // assigned zones sees every location.
            if (restrictedZoneIds.Any())
            {
                // Once this filter applies, locations with a null zone are excluded.
                locations = locations.Where(q => q.ZoneId != null && restrictedZoneIds.Contains((int)q.ZoneId));
            }
        }

        // ItemCount counts distinct item master ids, so three inventory rows of two items give 2,
        // while Quantity sums all rows.
        var t = await locations.Select(l => new ReplenLocation 
            {
                Id = l.Id,
                Name = l.Name,
                Zone = l.Zone != null ? l.Zone.Name ?? string.Empty : string.Empty,
                ItemCount = l.Inventories.Count > 0 ? l.Inventories.Select(i => i.ItemMasterId).Distinct().Count() : 0,
                Quantity = l.Inventories.Count() > 0 ? l.Inventories.Sum(i => i.Quantity) : 0,
                PriorityPuts = 0
            }).ToListAsync().ConfigureAwait(false);
        return t;
    }
}
