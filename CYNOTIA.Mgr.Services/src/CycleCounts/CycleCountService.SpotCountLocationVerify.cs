/*
 * Resolves a scanned location name to a spot-count location record for a given user. It first
 * checks the scan, the app settings, the user and the user's group, and returns a typed error at
 * the first check that fails. The user's count-restricted zone IDs then limit which locations are
 * accepted.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.CycleCounts.Models;
using CYNOTIA.Cmn.DataStructures;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CYNOTIA.Mgr.Services.CycleCounts;

public partial class CycleCountService : ICycleCountService
{
    public async Task<ErrorOr<SpotCountLocation>> SpotCountLocationVerifyAsync(int userId, string locationName)
    {
        if (string.IsNullOrWhiteSpace(locationName))
        {
            return Error.Validation("General.Validation", "No data received.");
        }

        // Normalization runs only after the blank check, and the database lookup uses the
        // normalized value.
        locationName = locationName.NormalizeScan();

        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (appSettings is null)
        {
            return Error.NotFound("General.NotFound", "Could not resolve app settings.");
        }

        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
        {
            return Error.NotFound("General.NotFound", "Could not find user.");
        }

        if (user.UserGroup is null)
        {
            return Error.NotFound("General.NotFound", "User not assigned to a user group.");
        }

        // This flag is true only when the settings name CynotiaFulfillment as the source of order
        // operations, and it shapes the restricted-zone lookup.
        bool useWorkOrder = appSettings.PerformOrderOperationsFrom == TabletAppType.CynotiaFulfillment;

        int[] restrictedZoneIds = await GetCountRestrictedZoneIdsAsync(user, useWorkOrder).ConfigureAwait(false);

        // The name match upper-cases both sides, so it ignores case. If several rows match, the
        // first is taken. ZoneId is projected next to the result only for the zone check below.
        var location = await _db.Locations
            .AsNoTracking()
            .Where(l => l.Name.ToUpper() == locationName.ToUpper())
            .Select(l => new
            {
                Location = new SpotCountLocation
                {
                    LocationId = l.Id,
                    LocationName = l.Name,
                    LocationType = (int)l.LocType,
                    ZoneName = l.Zone != null && l.Zone.Name != null ? l.Zone.Name : string.Empty,
                },
                ZoneId = l.ZoneId,
            })
            .FirstOrDefaultAsync().ConfigureAwait(false);

        if (location is null)
        {
            return Error.NotFound("General.NotFound", "Invalid Location Scan");
        }

        // An empty list means the user has no zone limit. Otherwise, with restricted IDs {3, 5}, a
        // location whose ZoneId is null or 4 gets a Conflict error.
        if (restrictedZoneIds.Length > 0)
        {
            if (!location.ZoneId.HasValue || !restrictedZoneIds.Contains(location.ZoneId.Value))
            {
                return Error.Conflict("General.Conflict", $"{location.Location.LocationName} is not in one of your assigned zones.");
            }
        }

        return location.Location;
    }
}
