/*
 * Looks up inventory rows by location name and returns them as replenishment items, with an
 * item-number, description, image and quantity taken from each row's item master.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    #region Replenishment Tasks

    // inventory held at the named location
    public async Task<ErrorOr<IEnumerable<ReplenLocationItem>>> GetReplenLocationItems(
        LegacyGetReplenInventory data)
    {
        // The name match ignores case because both sides are upper-cased, so "a1" matches "A1".
        // Null descriptions and image URLs become empty strings.
        var replenList = await _db.Inventories
            .Where(i => i.Location.Name.ToUpper() == data.LocationName.ToUpper())
            .Select(i => new ReplenLocationItem
            {
                Id = i.Id,
                ItemNumber = i.ItemMaster.ItemNumber,
                Description = i.ItemMaster.ItemDescription ?? string.Empty,
                ImageUrl = i.ItemMaster.ImageUrl ?? string.Empty,
                Quantity = i.Quantity
            })
            .ToListAsync()
            .ConfigureAwait(false);

        if (replenList is null)
            return Error.NotFound("General.NotFound", $"No inventory found for location {data.LocationName}");

        // A location name that matches no rows yields an empty list here.
        return replenList;
    }

    #endregion
}
