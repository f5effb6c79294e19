/*
 * Suggests up to five empty Pick locations for a replenishment put-away, as a list or an ErrorOr
 * error. It first requires app settings, the user and the user's group. For zone and proximity
 * selection it also requires the item and its home location. It then builds one shared query of
 * empty locations, narrowed to the user's areas when the group demands it. Finally, that query is
 * either ranked by pick-sequence distance from an origin or filtered to the item's replenishment
 * zone.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    public async Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetSuggestedEmptyPutawayLocationsAsync(LegacyGetEmptyPutawayLocations data)
    {
        AppSettings? settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (settings == null)
        {
            return Error.NotFound("General.NotFound", "Could not resolve app settings.");
        }
        User? user = await _userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
        if (user == null)
        {
            return Error.NotFound("General.NotFound", "Could not find user.");
        }
        if (user.UserGroup == null)
        {
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");
        }

        // Stays 0 for selection types other than zone or proximity. Those types still take the
        // distance branch below, so candidates are ranked by the absolute value of their own pick
        // sequence.
        int originLocPickSequence = 0;
        int? zoneId = null;
        if (data.SelectionType == LegacyReplenPutEmptyLocSelectionType.zone || data.SelectionType == LegacyReplenPutEmptyLocSelectionType.proximity)
        {
            ItemMaster? item = await _db.ItemMasters.Include(im => im.HomeLocation).FirstOrDefaultAsync(i => i.Id == data.ItemId).ConfigureAwait(false);
            if (item == null)
            {
                return Error.NotFound("General.NotFound", "Item not found.");
            }
            if (item.HomeLocationId == null)
            {
                return Error.Conflict("General.Conflict", "No home location assigned to item.");
            }
            // Starts from the home location's pick sequence, falling back to 0 if it is absent.
            // For proximity this value is replaced below, but the home-location check above still
            // applies.
            originLocPickSequence = item?.HomeLocation?.PickSequence ?? 0;
            zoneId = item?.ReplenishmentZoneId;
        }

        if (data.SelectionType == LegacyReplenPutEmptyLocSelectionType.proximity)
        {
            // Matches the name case-insensitively by upper-casing both sides; the first match is
            // used.
            Location? originLoc = await _db.Locations.FirstOrDefaultAsync(l => l.Name.ToUpper() == data.OriginLoc.ToUpper()).ConfigureAwait(false);
            if (originLoc == null)
            {
                return Error.NotFound("General.NotFound", "Origin location not found.");
            }
            originLocPickSequence = originLoc.PickSequence;
        }

        int unknownId = await _locationService.GetUnknownLocationIdAsync();
        // A location counts as empty when it holds no inventory rows and is a Pick location; the unknown
        // location is always left out.
        IQueryable<Location> query = _db.Locations.Where(l => (l.Inventories == null || l.Inventories.Count == 0) && l.LocType == LocationType.Pick && l.Id != unknownId);

        IEnumerable<int> restrictedAreaIds = Array.Empty<int>();
        // When area restriction is on, a user with no areas gets a Conflict error rather than an
        // empty list.
        if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByArea)
        {
            restrictedAreaIds = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);
            if (restrictedAreaIds.Count() > 0)
            {
                query = query.Where(q => q.AreaId != null && restrictedAreaIds.Contains((int)q.AreaId));
            }
            else
            {
                return Error.Conflict("General.Conflict", "Replen put is restricted by area and the user does not belong to any areas.");
            }
        }

        if (data.SelectionType != LegacyReplenPutEmptyLocSelectionType.zone)
        {
            // Every candidate's distance is loaded into memory and then sorted. For example, with
            // an origin at 120, locations at 118 and 125 get distances 2 and 5, so 118 ranks
            // first.
            var proximities = await query.Select(l => new { LocId = l.Id, Proximity = Math.Abs(l.PickSequence - originLocPickSequence) }).OrderBy(l => l.Proximity).ToListAsync().ConfigureAwait(false);
            var emptyLocIds = proximities.Select(l => l.LocId).Take(5);
            // The five nearest ids are fetched again, but this query has no ordering. The results
            // come back in whatever order the database yields, not by distance.
            return await _db.Locations.Where(l => emptyLocIds.Contains(l.Id)).Select(l => new LegacyReplenPutawaySuggestedLocation()
            {
                Id = l.Id,
                Type = 3,
                Name = l.Name,
                PickSeq = l.PickSequence,
                Zone = l.Zone.Name ?? string.Empty,
                Qty = 0,
                Lots = new List<LegacyReplenServiceLot>()
            }).ToListAsync().ConfigureAwait(false);
        }
        else
        {
            // Null here means the item has no replenishment zone.
            if (zoneId == null)
            {
                return Error.Conflict("General.Conflict", "No zone assigned to item.");
            }
            // There is no ordering before Take(5), so which five in-zone empty locations are
            // returned is up to the database.
            var addlEmptyLocs = await query.Where(l => l.ZoneId == zoneId).Select(l => new LegacyReplenPutawaySuggestedLocation()
            {
                Id = l.Id,
                Type = 3,
                Name = l.Name,
                PickSeq = l.PickSequence,
                Zone = l.Zone.Name ?? string.Empty,
                Qty = 0,
                Lots = new List<LegacyReplenServiceLot>()
            }).Take(5).ToListAsync().ConfigureAwait(false);
            return addlEmptyLocs;
        }
    }
}
