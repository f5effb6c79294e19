/*
 * Builds the list of replenishment locations that hold inventory, after checking that the
 * settings, the user and the user's group exist; a missing one returns an error instead. The
 * location query is built up in steps. When the group restricts replenishment puts by area, it is
 * narrowed to the user's areas. It is then projected and runs once at the end.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    /// <summary>
    /// Returns Replenish locations that hold at least one inventory row, or an error when settings,
    /// the user or the user's group is missing.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<ReplenLocation>>> GetReplenLocations(LegacyGetReplenLocations data)
    {
        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (appSettings is null)
            return Error.NotFound(description: "Could not resolve app settings.");

        var user = await _userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound(description: "Could not find user.");

        if (user.UserGroup is null)
            return Error.Conflict(description: "User not assigned to a user group.");

        var query = _db.Locations.Where(l => l.LocType == LocationType.Replenish && l.Inventories != null & l.Inventories.Count > 0);

        IEnumerable<int> restrictedAreaIds = Array.Empty<int>();

        // When the group restricts by area and the user has no areas, a conflict error is returned
        // rather than an empty list.
        if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByArea)
        {
            restrictedAreaIds = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);

            if (restrictedAreaIds.Count() > 0)
            {
                // Locations without an area are left out, since the cast needs a value.
                query = query.Where(q => q.AreaId != null && restrictedAreaIds.Contains((int)q.AreaId));
            }
            else
            {
                return Error.Conflict(description: "Replen put is restricted by area and the user does not belong to any areas.");
            }
        }

        // Quantity sums the location's inventory quantities, while ItemCount counts distinct item
        // ids. For example, rows (item 7, qty 3) and (item 7, qty 2) give Quantity 5 and ItemCount
        // 1.
        var result = query.Select(l => new ReplenLocation
        {
            Id = l.Id,
            Name = l.Name,
            Zone = l.Zone != null ? l.Zone.Name ?? string.Empty : string.Empty,
            PriorityPuts = 0,
            Quantity = l.Inventories.Count() > 0 ? l.Inventories.Sum(i => i.Quantity) : 0,
            ItemCount = l.Inventories.Count > 0 ? l.Inventories.Select(i => i.ItemMasterId).Distinct().Count() : 0
        });

        // The composed query executes only here.
        return await result.ToListAsync().ConfigureAwait(false);
    }
}
