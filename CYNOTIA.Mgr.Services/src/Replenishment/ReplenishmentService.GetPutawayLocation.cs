/*
 * Resolves a scanned location for a replenishment putaway. It loads the app settings and the
 * requesting user, normalizes the scanned name, and then queries the location together with its
 * inventories and their lots, without change tracking. When the user's group restricts putaway by
 * zone, only locations in the user's zones can match. Each failed step returns a
 * ReplenishmentErrors value instead of throwing.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment;

/// <summary>
/// Concrete implementation of <see cref="IReplenishmentService"/>.
/// </summary>
public partial class ReplenishmentService : IReplenishmentService
{
    public async Task<ErrorOr<ReplenPutawayLocation>> GetPutawayLocationAsync(GetPutawayLocation data)
    {
        var settings = await appSettingsService.GetSettingsAsync().ConfigureAwait(false);

        if (settings is null) return ReplenishmentErrors.AppSettingsNotResolved;

        var user = await userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);

        if (user is null) return ReplenishmentErrors.UserNotFound;

        // The group must be present because its ReplenPutSettings decides below whether zones
        // filter the query.
        if (user.UserGroup is null) return ReplenishmentErrors.UserGroupMissing;

        // The name is normalized before it is compared with stored names, and the normalized value
        // is written back onto the caller's data object.
        data.LocationName = data.LocationName.NormalizeScan();

        // Include(Inventories).ThenInclude(Lot) loads the inventory + lot graph together
        // with the location in one query.
        IQueryable<Location> query = dbContext.Locations
            .AsNoTracking()
            .Include(l => l.Inventories)
            .Include(l => l.Inventories)
            .ThenInclude(i => i.Lot)
            .Where(l => l.Name == data.LocationName);

        IEnumerable<int> restrictedZoneIds = [];
        if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByZone)
        {
            restrictedZoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);
            // A user with no assigned zones gets no zone filter, so any location can match. With
            // zones [3, 5], a location in zone 5 matches, while one with a null zone does not.
            if (restrictedZoneIds.Any())
                query = query.Where(l => l.ZoneId != null && restrictedZoneIds.Contains((int)l.ZoneId));
        }

        // If several locations share the name, the query has no ordering, so the one returned is
        // not fixed.
        var location = await query.FirstOrDefaultAsync().ConfigureAwait(false);
        if (location is null) return ReplenishmentErrors.LocationNotFound;

        // Inventories are eagerly loaded via Include — no lazy-load SELECT at this point.
        ReplenPutawayLocation returnValue = new()
        {
            Id = location.Id,
            Name = location.Name,
            HasQuantityNotTrackedByLot = location.Inventories?.Any(i => i is { } inventory &&
                                                                        inventory.LotId == null &&
                                                                        inventory.Quantity > 0
                                       ) ?? false,
            ExistingLots = location.Inventories?
                                   .Where(i => i is { LotId: not null, Lot.LotNumber: { } inventoryLotName } &&
                                               inventoryLotName != data.LocationName)
                                   .Select(i => new ReplenInventoryLot { LotNumber = i.Lot!.LotNumber })
                                   .ToList()
        };

        // HasQuantityNotTrackedByLot is false when Inventories is null. A lot-less inventory with
        // quantity 0 does not count toward it, but one with quantity 4 does.
        return returnValue;
    }
}
