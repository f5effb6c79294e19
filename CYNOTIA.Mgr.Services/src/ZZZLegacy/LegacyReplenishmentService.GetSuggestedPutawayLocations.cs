/*
 * Suggests put-away locations for an item during legacy replenishment. It returns an error instead
 * when the app settings, the user, the user's group or the item cannot be resolved. Candidates are
 * the Reserve, Hold and BackStock locations that already hold the item. These are narrowed to the
 * user's areas when the user group restricts replen put by area. Each remaining location is
 * projected with its zone name, total quantity, lots and the creation time of its oldest inventory
 * row for the item.
 */
using System.Linq.Expressions;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;


namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Legacy replenishment put-away implementation. Superseded by <c>ReplenishmentService</c>,
/// which is Facility-based and drives replenishment off <c>FulfillableConsolidationLine</c>.
/// </summary>
public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    public async Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetSuggestedPutawayLocationsAsync(LegacyGetSuggestedPutawayLocations data)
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

        // The group is checked here because its replen put settings decide below whether the area
        // filter applies.
        if (user.UserGroup == null)
        {
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");
        }

        // AsSplitQuery loads the two included location collections in separate queries instead of
        // one joined result.
        var item = await _db.ItemMasters.AsNoTracking()
            .Include(im => im.HomeLocation).ThenInclude(l => l.Zone)
            .Include(im => im.DedicatedLocations).ThenInclude(l => l.Zone)
            .AsSplitQuery().FirstOrDefaultAsync(i => i.Id == data.ItemId);
        if (item == null)
        {
            return Error.NotFound("General.NotFound", "Item not found");
        }


        var unknownLocationId = await _locationService.GetUnknownLocationIdAsync();

        IEnumerable<LegacyReplenPutawaySuggestedLocation> result = new List<LegacyReplenPutawaySuggestedLocation>();
        // Only Reserve, Hold and BackStock locations that currently hold this item are
        // candidates; Distinct keeps one entry per location even when it holds several inventory
        // rows.
        var lpnLocTypeIds = await _db.Inventories.AsNoTracking().Where(i => i.ItemMasterId == item.Id && (i.Location.LocType == LocationType.BackStock ||
             i.Location.LocType == LocationType.Reserve || i.Location.LocType == LocationType.Hold)).Select(i => i.LocationId).Distinct().ToListAsync();

        var locQ = _db.Locations.Include(l => l.Zone).Include(l => l.Inventories).ThenInclude(i => i.Lot)
            .Where(l => lpnLocTypeIds.Contains(l.Id));

        // Stays empty when no area restriction applies, so the location query then runs without an
        // area filter.
        IEnumerable<int> restrictedAreaIds = Array.Empty<int>();
        if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByArea == true)
        {
            restrictedAreaIds = await _userService.GetUserAreaIdsAsync(user!.Id).ConfigureAwait(false);
            if (restrictedAreaIds.Count() > 0)
            {
                // Locations with no area are excluded whenever the restriction is active.
                locQ = locQ.Where(q => q.AreaId != null && restrictedAreaIds.Contains((int)q.AreaId));
            }
            else
            {
                // An empty area list is rejected here rather than producing an empty result.
                return Error.Conflict("General.Conflict", "Replen put is restricted by area and the user does not belong to any areas.");
            }

        }
        var locs = await locQ.ToListAsync().ConfigureAwait(false);
        foreach (var loc in locs)
        {
            // Takes the earliest CreateDateTime among this item's rows in the location; rows
            // created on the 3rd and the 1st give the 1st.
            var lpn = loc.Inventories?.Where(i => i.ItemMasterId == item.Id).Min(i => i.CreateDateTime);
            // Qty and Lots cover every inventory row loaded for the location, not only rows of
            // this item. A location holding 5 of this item and 3 of another reports 8. Lots skips
            // rows that have no lot.
            result = result.Append(new LegacyReplenPutawaySuggestedLocation
            {
                Id = loc.Id,
                Type = 2,
                LocType = (int)loc.LocType,
                Name = loc.Name,
                Zone = loc.Zone?.Name ?? string.Empty,
                Qty = loc.Inventories?.Sum(i => i.Quantity) ?? 0,
                CreatedDateTimeString = lpn?.ToString("yyyy-MM-ddTHH:mm:ssZ") ?? string.Empty,
                Lots = loc.Inventories?.Where(i => i.Lot != null).Select(i => new LegacyReplenServiceLot
                {
                    Id = i!.Lot!.Id,
                    LotNumber = i.Lot.LotNumber,
                    ItemQty = i.Quantity
                }).ToList() ?? new List<LegacyReplenServiceLot>(),
                PickSeq = loc.PickSequence
            });
        }

        // Locations come back in the order the query returned them, since no sort is applied.
        return ErrorOrFactory.From(result);
    }
}
