using ErrorOr;
using LinqKit;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Shared.Models;
using System.Diagnostics.CodeAnalysis;
using CYNOTIA.Mgr.Dom.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Picking
{
    /// <summary>
    /// Provides services for managing picking operations, including retrieval of pick locations and unconfirmed pick
    /// operations.
    /// </summary>
    /// <remarks>PickingService implements the IPickingService interface and is intended for use in
    /// warehouse management or inventory automation systems.</remarks>
    public partial class PickingService : IPickingService
    {
        /// <summary>
        /// Asynchronously retrieves available pick locations for a specified item and provides details suitable for
        /// ticketing and picking operations.
        /// </summary>
        /// <remarks>This method is typically used in warehouse management scenarios where multiple users may
        /// operate within the same facility. Ensure that the <paramref name="userId"/> has permission to access the
        /// specified <paramref name="facilityId"/> to avoid a forbidden error. The method does not modify any data;
        /// it's safe to call for read-only operations such as displaying available pick locations in a UI.</remarks>
        /// <param name="userId">The unique identifier of the user requesting pick location information. This is used to verify user existence
        /// and facility access rights.</param>
        /// <param name="itemId">The unique identifier of the item for which to retrieve pick locations.</param>
        /// <param name="facilityId">The unique identifier of the facility where the item is located. The user must have access to this
        /// facility.</param>
        /// <param name="locationId">An optional location identifier to exclude from the results. Specify
        /// null to include all relevant locations.</param>
        /// <param name="isBatch">When true, the user's zones are not used to filter the locations.</param>
        public async Task<ErrorOr<IReadOnlyList<PickTicketInventory>>> GetLocationsForPickTicketAsync(int userId,
                   int itemId,
                   Guid facilityId,
                   int? locationId,
                   bool isBatch)
        {
            var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
            if (user is null)
                return Error.NotFound("General.NotFound", "User not found.");

            // Check if user has access to the facility
            var facilities = user.UserFacilities.Select(uf => uf.FacilityId).ToList();
            // An unassigned user gets a validation error rather than forbidden, so callers can
            // tell the two cases apart.
            if (facilities.Count == 0)
                return Error.Validation("General.Validation", "User is not assigned a facility.");

            // Access is checked only against the user's facility list; the query below also
            // filters by facility so no other facility's stock is returned.
            if (!facilities.Contains(facilityId))
                return Error.Forbidden("General.Forbidden", "User does not have access to the requested facility.");

            if (user.UserGroup is null)
                return Error.Validation("General.Validation", "User has no assigned user group.");

            // Get user zones if the user has zones and this is not a batch
            List<int> userZoneIds = [];
            // Users without zones, and batch requests, see every zone in the facility.
            if (user.UserZones.Count != 0 && !isBatch)
            {
                userZoneIds = user.UserZones.Select(uz => uz.ZoneId).ToList();
            }

            // No tracking is needed because the item is only read for its home and dedicated
            // locations.
            var item = await _db.ItemMasters.AsNoTracking()
                .Include(i => i.DedicatedLocations)
                .FirstOrDefaultAsync(i => i.Id == itemId)
                .ConfigureAwait(false);
            if (item is null)
                return Error.NotFound("General.NotFound", "Item not found.");

            // Get item attributes
            int? homeLocationId = null;
            var dedicatedLocationIds = new List<int>();

            if (item != null)
            {
                homeLocationId = item.HomeLocationId;
                dedicatedLocationIds.AddRange(item.DedicatedLocations.Select(l => l.Id));
            }

            var token = _db.Inventories.AsNoTracking()
                .Where(i => i.ItemMasterId == itemId && i.Location.FacilityId == facilityId);

            // Filter by user zones if applicable
            if (userZoneIds.Count != 0)
            {
                // The null check keeps zone-less locations out; the ?? 0 only satisfies the
                // nullable comparison.
                token = token.Where(i => i.Location.ZoneId != null && userZoneIds.Contains(i.Location.ZoneId ?? 0));
            }

            // Get override picking location types
            var overrideLocationTypes = user.UserGroup.PickingSettings.PickLocationOverrideLocationTypes ?? [];

            // Filter by allowed location types
            if (overrideLocationTypes.Count != 0)
            {
                // Override types replace the group's replenishment setting entirely; only the
                // listed types pass, even if they exclude bulk picking.
                token = token.Where(i => overrideLocationTypes.Contains(i.Location.LocType));
            }
            else if (user.UserGroup.PickingSettings.AllowPicksFromReplenLocations)
            {
                // Replenishment pickers may use picking and replenishment locations; everyone else
                // is limited to picking locations below.
                token = token.Where(i => i.Location.LocType == LocationType.Pick ||
                          i.Location.LocType == LocationType.Replenish);
            }
            else
            {
                token = token.Where(i => i.Location.LocType == LocationType.Pick);
            }

            // Exclude the specified location if provided
            if (locationId.HasValue)
            {
                // A null LocationId on an inventory row compares as not equal here, so such rows
                // are not dropped by this filter.
                token = token.Where(i => i.LocationId != locationId);
            }

            // Group inventory by location
            var inventoryByLocation = await token.AsNoTracking()
                .Include(i => i.Location)
                .Include(i => i.Lot)
                .GroupBy(i => i.Location.Id)
                .ToArrayAsync()
                .ConfigureAwait(false);

            List<PickTicketInventory> results = [];

            foreach (var locationGroup in inventoryByLocation)
            {
                // Groups from GroupBy are never empty; this guard only skips a case that cannot
                // occur.
                var firstInventory = locationGroup.FirstOrDefault();
                if (firstInventory is null)
                    continue;

                // LocType is the stored type: this model has no home or dedicated location type.
                // Id is the first inventory row's id, not the location's.
                results.Add(new PickTicketInventory()
                {
                    Id = firstInventory.Id,
                    Location = new PickTicketLocation()
                    {
                        Id = firstInventory.Location.Id,
                        Name = firstInventory.Location.Name,
                        LocType = (int)firstInventory.Location.LocType
                    },
                    Quantity = locationGroup.Sum(i => i.Quantity),
                    AvailableLots = locationGroup.Where(i => i.Lot != null).Select(i => new ServiceLot()
                    {
                        Id = i.Lot.Id,
                        LotNumber = i.Lot.LotNumber,
                        LotExpirationDateTime = i.Lot.ExpirationDate?.ToString("MM/dd/yyyy") ?? string.Empty
                    })
                });
            }

            // Add a location "[?]" to the results if the unknown location is found
            var unknownLocation = await _locationService.GetUnknownLocationAsync().ConfigureAwait(false);
            if (unknownLocation != null)
            {
                // If theres no results then we add a location "[?]" to indicate no locations were found
                if (results.All(r => r.Location.Id == unknownLocation.Id))
                {
                    results.Add(new PickTicketInventory()
                    {
                        Location = new PickTicketLocation()
                        {
                            Id = unknownLocation.Id,
                            Name = unknownLocation.Name,
                            LocType = (int)unknownLocation.LocType
                        },
                        Quantity = 0,
                        AvailableLots = []
                    });
                }
            }

            return results;
        }
    }
}
