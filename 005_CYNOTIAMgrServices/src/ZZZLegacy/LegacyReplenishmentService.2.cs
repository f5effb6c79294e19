using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Legacy replenishment hub. All headline replenishment entry points — task assignment,
/// quick-assign, quick-assign-nearby, and the aggregate-need + backstock data builders —
/// live here.
/// </summary>
public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    /// <summary>
    /// Assign a list of tasks to a user
    /// </summary>
    public async Task<ErrorOr<int>> AssignTasksAsync(
        int userId,
        int deviceId,
        IEnumerable<int> taskIds
        )
    {
        // An empty id list is rejected before any lookup.
        if (taskIds.Count() == 0)
        {
            return Error.Validation("General.Validation",
                "At least one task must be provided.");
        }

        var user = await _userService.GetUserByIdAsync(userId)
            .ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound("General.NotFound",
                "Could not find user.");
        }

        if (user.UserGroup == null)
        {
            return Error.Conflict("General.Conflict",
                "User not assigned to a user group.");
        }

        var tasksQuery = _db.ReplenishmentTasks.Where(TasksAreAvailable()
            .And(t => taskIds.Contains(t.Id)));

        // With area restriction on, a user with no areas is refused instead of being given
        // unrestricted tasks.
        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByArea)
        {
            var userAreaIds = await _userService.GetUserAreaIdsAsync(user.Id)
            .ConfigureAwait(false);

            if (userAreaIds.Count() > 0)
            {
                tasksQuery = tasksQuery.Where(TasksInAreas(userAreaIds));
            }
            else
            {
                return Error.Conflict("General.Conflict",
                "Replen pick is restricted by area and the user does not belong to any areas.");
            }
        }

        var now = DateTime.UtcNow;

        // A single set-based update; the returned count can be below the number of ids when some
        // are no longer available or out of the user's areas.
        return await tasksQuery
            .ExecuteUpdateAsync(x =>
            {
                x.SetProperty(t => t.DeviceId, t => deviceId)
                    .SetProperty(t => t.Status, t => WorkQueueTaskStatus.Assigned)
                    .SetProperty(t => t.UpdatedBy, t => user.UserName)
                    .SetProperty(t => t.UpdatedDateTime, t => now);
            })
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Assign a task to user, priority tasks
    /// </summary>
    /// <returns>Number of tasks assigned</returns>
    public async Task<ErrorOr<int>> QuickAssignPriorityTasksAsync(int userId, int deviceId)
    {
        var user = await _userService.GetUserByIdAsync(userId)
            .ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound("General.NotFound",
                "Could not find user.");
        }

        if (user.UserGroup == null)
        {
            return Error.Conflict("General.Conflict",
                "User not assigned to a user group.");
        }

        var tasksQuery = _db.ReplenishmentTasks.Where(TasksAreAvailable()
            .And(TasksArePriority()));

        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByArea)
        {
            var userAreaIds = await _userService.GetUserAreaIdsAsync(user.Id)
                .ConfigureAwait(false);
            
            if(userAreaIds.Count() > 0)
            {
                tasksQuery = tasksQuery.Where(TasksInAreas(userAreaIds));
            }
            else
            {
                return Error.Conflict("General.Conflict",
                    "Replen pick is restricted by area and the user does not belong to any areas.");
            }
        }

        // At most 5 tasks are assigned, lowest Priority first.
        var tasks = await tasksQuery
            .OrderBy(q => q.Priority)
            .Take(5)
            .ToListAsync()
            .ConfigureAwait(false);

        foreach (ReplenishmentTask task in tasks)
        {
            task.DeviceId = deviceId;
            task.Status = WorkQueueTaskStatus.Assigned;
        }

        // This path does not set UpdatedBy or UpdatedDateTime, unlike AssignTasksAsync.
        await _db.SaveChangesAsync()
            .ConfigureAwait(false);

        return tasks.Count();
    }

    /// <summary>
    /// Quick assign the replen task nearest to a location to specified user and device.
    /// </summary>
    /// <returns>Id of the newly assigned task or error.</returns>
    public async Task<ErrorOr<int>> QuickAssignNearbyTasksAsync(int userId, int deviceId, string locationName)
    {
        var user = await _userService.GetUserByIdAsync(userId)
            .ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound("General.NotFound",
                "Could not find user.");
        }

        if (user.UserGroup == null)
        {
            return Error.Conflict("General.Conflict",
                "User not assigned to a user group.");
        }

        var tasksQuery = _db.ReplenishmentTasks.Where(TasksAreAvailable()
            .And(TasksHaveLocation()));

        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByArea)
        {
            var userAreaIds = await _userService.GetUserAreaIdsAsync(user.Id)
                .ConfigureAwait(false);

            if (userAreaIds.Count() > 0)
            {
                tasksQuery = tasksQuery.Where(TasksInAreas(userAreaIds));
            }
            else
            {
                return Error.Conflict("General.Conflict",
                    "Replen pick is restricted by area and the user does not belong to any areas.");
            }
        }

        // Ordering by Priority then Id keeps ties stable, so equal distances pick the lowest
        // priority then lowest Id.
        var tasks = await tasksQuery
            .OrderBy(q => q.Priority)
            .ThenBy(q => q.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        //Find the task whose location name is closest
        var task = tasks.OrderBy(t => LevenshteinDistance(t.Location!.Name, locationName))
            .FirstOrDefault();

        if (task == null)
        {
            // No tasks, error no tasks
            return Error.NotFound("General.NotFound", "Could not find any tasks.");
        }

        // Goes through AssignTasksAsync so the availability and area checks run again at update
        // time.
        var assignTaskErr = await AssignTasksAsync(userId, deviceId, new[] { task.Id })
            .ConfigureAwait(false);

        if (assignTaskErr.IsError)
        {
            // Failed to assign task, error
            return assignTaskErr;
        }

        // Success, no error
        return task.Id;
    }

    /// <summary>
    /// Get existing item lots
    /// </summary>
    /// <returns>List of Lots at location</returns>
    private async Task<IEnumerable<LegacyReplenServiceLot>> GetExstingLots(int itemId, int locationId)
    {
        return await _db.Inventories
            .Where(i => i.ItemMasterId == itemId
                && i.LocationId == locationId
                && i.LotId != null)
            .Select(i => new LegacyReplenServiceLot()
            {
                Id = i.LotId ?? 0,
                ItemQty = i.Quantity,
                LotNumber = i.Lot!.LotNumber,
                LotExpirationDateTime = $"{i.Lot.ExpirationDate: MM/dd/yyyy}",
                LotCreatedDateTime = i.Lot.CreatedDateTime.ToString("MM/dd/yyyy") ?? string.Empty
            })
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Get the amount of need for a certain item at a location,
    /// based on min-max qty and available inventory.
    /// </summary>
    private static int GetNeed(int minQty, int maxQty, int availableInventoryQty, int openOrderQty)
    {
        var need = 0;

        // Need is only computed below a positive min or when stock does not cover open orders;
        // otherwise it stays 0.
        if ((minQty > 0 && availableInventoryQty < minQty)
            || availableInventoryQty < openOrderQty)
        {
            if (maxQty > 1)
            {
                // Max above 1 refills to Max. Example: Max 50, available 12 gives 38.
                need = maxQty - availableInventoryQty;
            }
            else if (minQty > 0)
            {
                need = minQty + openOrderQty - availableInventoryQty;
            }
            else
            {
                need = openOrderQty - availableInventoryQty;
            }
        }

        return need;
    }

    /// <summary>
    /// Common check for all tasks that need to be considered available
    /// </summary>
    private static Expression<Func<ReplenishmentTask, bool>> TasksAreAvailable()
    {
        // A task is available only when it has no device and is not on hold, assigned or in
        // progress.
        return t => t.Status != WorkQueueTaskStatus.Hold
            && t.Status != WorkQueueTaskStatus.Assigned
            && t.Status != WorkQueueTaskStatus.InProcess
            && t.DeviceId == null;
    }

    /// <summary>
    /// Common check for when tasks are from a priority
    /// </summary>
    private static Expression<Func<ReplenishmentTask, bool>> TasksArePriority()
    {
        // Lower Priority numbers are treated as more urgent; 5 or below counts as priority.
        return t => t.Priority <= 5;
    }

    /// <summary>
    /// Common check for when the tasks will have a location
    /// </summary>
    private static Expression<Func<ReplenishmentTask, bool>> TasksHaveLocation()
    {
        return t => t.LocationId != null;
    }

    /// <summary>
    /// Common check for when tasks are required to be in an area.
    /// </summary>
    private static Expression<Func<ReplenishmentTask, bool>> TasksInAreas(IEnumerable<int> areaIds)
    {
        // Tasks with no location or no area never match an area restriction.
        return t => t.Location != null
            && t.Location.AreaId != null
            && areaIds.Contains((int)t.Location.AreaId);
    }

    /// <summary>
    /// Common check for when tasks are assigned to a specific device
    /// </summary>
    private static Expression<Func<ReplenishmentTask, bool>> TasksAreAssignedTo(int deviceId)
    {
        return t => t.Status != WorkQueueTaskStatus.InProcess
            && t.DeviceId == deviceId;
    }

    /// <summary>
    /// Search for a pick location by name.
    /// </summary>
    public async Task<ErrorOr<LegacyReplenPickLocation>> InitPickLocScanAsync(LegacyInitPickLocScanData data)
    {
        var locationQuery = _db.Locations.AsNoTracking()
            .Where(l => l.Name.ToUpper() == data.LocName.ToUpper());

        if (data.RestrictByArea)
        {
            var validAreaIds = await _db.UserAreas
                .Where(u => u.UserId == data.UserId)
                .Select(u => u.AreaId)
                .ToListAsync()
                .ConfigureAwait(false);

            // With area restriction on, a user with no areas is refused outright.
            if (validAreaIds.Any())
            {
                locationQuery = locationQuery.Where(l => l.AreaId != null && validAreaIds.Contains((int)l.AreaId));
            }
            else
            {
                return Error.Conflict("General.Conflict",
                    "No Areas assigned to User");
            }
        }

        var location = await locationQuery.FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (location == null)
        {
            return Error.NotFound("General.NotFound",
                "Location not found");
        }

        // The name search is not limited by type, so a match that is not a replen location is
        // refused here.
        if (location.LocType != LocationType.Replenish)
        {
            return Error.Conflict("General.Conflict",
                "Location is not a replenishment location");
        }

        return new LegacyReplenPickLocation()
        {
            Id = location.Id,
            Name = location.Name
        };
    }
}
