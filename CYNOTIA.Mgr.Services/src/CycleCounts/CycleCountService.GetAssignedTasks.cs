/*
 * Returns the cycle-count tasks in Assigned status for one device, flattened into
 * AssignedCycleCountTask records by a single database query. Before querying, it checks that app
 * settings resolve, that the user exists and that the user belongs to a user group, and it returns
 * a NotFound error at the first check that fails.
 */
using Microsoft.EntityFrameworkCore;
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using LinqKit;
using CYNOTIA.Mgr.Services.CycleCounts.Models;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.CycleCounts
{
    public partial class CycleCountService : ICycleCountService
    {
        /// <summary>
        /// ItemCount sums only the task item's inventory at the task's location, while TotalCount
        /// sums every item's inventory there. For example, if the location holds 5 of the item and
        /// 3 of another, the counts are 5 and 8.
        /// </summary>
        public async Task<ErrorOr<IEnumerable<AssignedCycleCountTask>>> GetAssignedTasksAsync(int userId, int deviceId)
        {
            var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (appSettings is null)
                return Error.NotFound("General.NotFound", "Could not resolve app settings.");

            var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
            if (user is null)
                return Error.NotFound("General.NotFound", "Could not find user.");
            // A user with no group is reported as NotFound, not as a different error kind.
            if (user.UserGroup is null)
                return Error.NotFound("General.NotFound", "User not assigned to a user group.");

            // Only Assigned tasks are returned.
            var query = _db.CycleCountTasks.Where(c => c.DeviceId == deviceId && c.Status == WorkQueueTaskStatus.Assigned)
                .Select(c => new AssignedCycleCountTask
                {
                    Id = c.Id,
                    LocationId = c.LocationId,
                    LocationName = c.Location.Name,
                    LocationZone = c.Location.Zone != null ? (c.Location.Zone.Name ?? String.Empty) : String.Empty,
                    LocationType = (int)c.Location.LocType,
                    PickSequence = c.Location.PickSequence,
                    ItemCount = c.ItemMaster!.Inventories.Where(i => i.LocationId == c.LocationId).Sum(i => i.Quantity),
                    TotalCount = c.Location.Inventories.Sum(i => i.Quantity),
                    ItemId = c.ItemMasterId ?? 0,
                    ItemNumber = c.ItemMaster != null ? c.ItemMaster.ItemNumber : String.Empty,
                    ImageUrl = c.ItemMaster != null ? (c.ItemMaster.ImageUrl ?? String.Empty) : String.Empty,
                    ItemDescription = c.ItemMaster != null ? (c.ItemMaster.ItemDescription ?? String.Empty) : String.Empty,
                    RequireLotNumber = c.ItemMaster != null ? c.ItemMaster.RequireLotNumber : false,
                    Priority = c.Priority,
                    IsRecount = c.ParentCountId != null,
                    ItemAliases = c.ItemMaster!.ItemAliases.Select(i => new FlatItemAlias
                    {
                        Id = i.Id,
                        Value = i.Value,
                        Quantity = c.ItemMaster.ItemMetadataList.Where(m => m.ItemAliasId == i.Id).Select(iml => iml.Quantity).FirstOrDefault()
                    })

                });

            // EF Core translates the whole projection, including the nested alias list, when the
            // query runs here. Each alias Quantity is the first matching metadata quantity, or the
            // default when none matches.
            var result = await query.ToListAsync().ConfigureAwait(false);
            // With no matching tasks the caller receives an empty list, not an error.
            return result is not null ? result : [];
        }
    }
}
