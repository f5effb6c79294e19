/*
 * Builds the list of backstock and reserve inventory rows for one item that a user may use for
 * replenishment, each carrying the lots held at its location. The user and their group are
 * resolved first, then locations may be narrowed to the user's assigned areas. App-wide settings
 * then add an area-type filter and choose the ordering before the rows are projected. A further
 * query per returned row fills its lot list. Failures come back as ErrorOr errors, not exceptions.
 */
using System.Diagnostics.CodeAnalysis;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Cmn.Dom;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[SuppressMessage("Style", "IDE0290:Use primary constructor", Justification = "<Pending>")]
public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    public async Task<ErrorOr<IEnumerable<LegacyReplenLocOverrideInventory>>> GetLocOverrideInventory(
        LegacyGetLocOverrideInventoryData data)
    {
        var user = await _userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
        if (user == null)
            return Error.NotFound("General.NotFound", "Could not find user.");

        // The group is required because its replenishment pick settings decide the area
        // restriction below.
        if (user.UserGroup == null)
            return Error.Conflict("General.Conflict", "User not assigned to a group.");

        // Read-only query, so tracking is off. Only BackStock or Reserve locations are considered.
        var query = _db.Inventories.AsNoTracking()
            .Include(l => l.Lot)
            .Include(l => l.Location)
            .ThenInclude(l => l.Area)
            .Where(i => i.ItemMaster.ItemNumber == data.ItemNumber &&
                    (i.Location.LocType == LocationType.BackStock || i.Location.LocType == LocationType.Reserve));

        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByArea)
        {
            var validAreaIds = await _db.UserAreas
                .AsNoTracking()
                .Where(u => u.UserId == data.UserId)
                .Select(u => u.AreaId)
                .ToListAsync().ConfigureAwait(false);

            // With the restriction on, an empty area list is treated as an error rather than
            // returning every location. Locations with no area are also dropped by the filter.
            if (validAreaIds.Count > 0)
                query = query.Where(i => i.Location.AreaId != null && validAreaIds.Contains(i.Location.AreaId.Value));
            else
                return Error.Conflict("General.Conflict", "No Areas assigned to User");
        }

        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);

        if (appSettings.ReplenInventoryNeedCalculationType == ReplenInventoryNeedCalculationType.Area)
            query = query.Where(i => (int)i.Location.Area.AreaType == 1);

        // Each ordering is ascending: smallest quantity, oldest row or earliest lot expiry comes
        // first. Any other strategy value leaves the order to the database.
        query = appSettings.ReplenBackstockDepletionStrategy switch
        {
            ReplenBackstockDepletionStrategy.MinQuantity => query.OrderBy(i => i.Quantity),
            ReplenBackstockDepletionStrategy.AgeOfInventory => query.OrderBy(i => i.CreateDateTime),
            ReplenBackstockDepletionStrategy.LotExpiration => query.OrderBy(i => i.Lot.ExpirationDate),
            _ => query
        };

        // The projection runs in the database. Missing locations or zones map to empty text or
        // zero. The expiry format string has a space after the colon, so a formatted date begins
        // with a space, and a null expiry yields an empty string.
        var replenAvailableLots = await query.Select(i => new LegacyReplenLocOverrideInventory()
        {
            Id = i.Id,
            LocationId = i.LocationId,
            LocationName = i.Location == null ? "" : i.Location.Name,
            LocationPickSeq = i.Location == null ? 0 : i.Location.PickSequence,
            LocType = i.Location == null ? 0 : (int)i.Location.LocType,
            LocZone = i.Location == null ? "" : i.Location.Zone == null ? "" : i.Location.Zone.Name,
            LocQty = i.Quantity,
            CreatedDate = i.Lot.CreatedDateTime.ToString("MM/dd/yyyy") ?? System.String.Empty,
            LotNumber = i.Lot == null ? "" : i.Lot.LotNumber,
            LotExpirationDate = i.Lot.ExpirationDate != null ? string.Format("{0: MM/dd/yyyy}",
                (DateTime?)i.Lot.ExpirationDate) : System.String.Empty,
        }).ToListAsync().ConfigureAwait(false);

        // This issues one query per returned row. Each query lists every lot-bearing inventory row
        // of this item at the same location, including the row itself. Unlike the main query, it
        // is tracked.
        foreach (var item in replenAvailableLots)
            item.AvailableLots = await _db.Inventories
                .Where(i => i.ItemMaster.ItemNumber == data.ItemNumber && i.LocationId == item.LocationId &&
                            i.LotId != null)
                .Select(i => new LegacyReplenServiceLot()
                {
                    Id = i.LotId ?? 0,
                    ItemQty = i.Quantity,
                    LotNumber = i.Lot.LotNumber,
                    LotExpirationDateTime = string.Format("{0: MM/dd/yyyy}", (DateTime?)i.Lot.ExpirationDate),
                    LotCreatedDateTime = i.Lot.CreatedDateTime.ToString("MM/dd/yyyy") ?? System.String.Empty,
                }).ToListAsync().ConfigureAwait(false);

        // When nothing matches, the result is an empty list, not an error.
        return replenAvailableLots;
    }

}
