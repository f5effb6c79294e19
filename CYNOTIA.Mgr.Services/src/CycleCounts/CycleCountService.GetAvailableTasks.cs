/*
 * Builds the list of cycle count tasks a user may pick up. It loads the app settings and the user,
 * and returns a not-found error if either is missing or the user has no user group. It then starts
 * from tasks with no device assigned and passes that query through ApplyCountRestrictionAsync. It
 * narrows recounts according to the group's settings and projects each task into an
 * AssignedCycleCountTask. The task table is read only at the final ToListAsync, so every filter
 * runs as one database query.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.CycleCounts.Models;
using CYNOTIA.Mgr.Services.Shared.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

// ReSharper disable InconsistentlySynchronizedField
namespace CYNOTIA.Mgr.Services.CycleCounts;

public partial class CycleCountService : ICycleCountService
{
    public async Task<ErrorOr<IEnumerable<AssignedCycleCountTask>>> GetAvailableTasksAsync(int userId)
    {
        // The settings are only checked for presence, and a missing value stops the call before
        // any task query is built.
        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (appSettings is null)
        {
            return Error.NotFound(
                "General.NotFound",
                "Could not resolve app settings.");
        }

        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
        {
            return Error.NotFound(
                "General.NotFound",
                "Could not find user.");
        }

        if (user.UserGroup is null)
        {
            return Error.NotFound(
                "General.NotFound",
                "User not assigned to a user group.");
        }

        var query = _db.CycleCountTasks
            .Include(cct => cct.ParentCount)
            // exclude tasks that already have an assigned device (task consumption)
            .Where(c => c.DeviceId == null);

        var userGroupSetting = user.UserGroup.CycleCountSettings;
        // The restriction step returns either errors, which are passed back as they are, or a
        // further-filtered query that replaces the current one.
        var restrictionResult = await ApplyCountRestrictionAsync(query, user).ConfigureAwait(false);
        if (restrictionResult.IsError)
        {
            return restrictionResult.Errors;
        }

        query = restrictionResult.Value;

        // With recounts disabled, only tasks without a ParentCountId remain. When recounts are
        // enabled and no different user is required, recounts stay in the list whoever made the
        // parent count. When a different user is required and userId is 7, a recount whose parent
        // count has UserId 7 is dropped, while a task with no parent maps to 0 and is kept.
        if (!userGroupSetting.EnableRecount)
        {
            query = query.Where(t => t.ParentCountId == null);
        }
        else if (user.UserGroup.CycleCountSettings.RequireDifferentUserForRecounts)
        {
            // if we require a different user than was assigned to the task, then
            // add that to the query condition
            query = query.Where(cc => (cc.ParentCount != null ? cc.ParentCount.UserId : 0) != userId);
        }
        
        // ItemCount sums the task item's quantities at this location only, while TotalCount sums
        // all inventory there. For example, 5 of the item and 3 of another item give 5 and 8. Each
        // alias Quantity is the first matching metadata quantity, or the default when none
        // matches.
        var tasks = await query.Select(
            c => new AssignedCycleCountTask
            {
                Id = c.Id,
                LocationId = c.LocationId,
                LocationName = c.Location.Name,
                LocationZone = c.Location.Zone != null ? c.Location.Zone.Name ?? string.Empty : string.Empty,
                LocationType = (int)c.Location.LocType,
                PickSequence = c.Location.PickSequence,
                ItemCount = c.ItemMaster.Inventories.Where(i => i.LocationId == c.LocationId)
                    .Sum(i => i.Quantity),
                TotalCount = c.Location.Inventories.Sum(i => i.Quantity),
                ItemId = c.ItemMasterId ?? 0,
                ItemNumber = c.ItemMaster != null ? c.ItemMaster.ItemNumber : string.Empty,
                ImageUrl = c.ItemMaster != null ? c.ItemMaster.ImageUrl ?? string.Empty : string.Empty,
                ItemDescription = c.ItemMaster != null ? c.ItemMaster.ItemDescription ?? string.Empty : string.Empty,
                RequireLotNumber = c.ItemMaster != null ? c.ItemMaster.RequireLotNumber : false,
                Priority = c.Priority,
                IsRecount = c.ParentCountId != null,
                ItemAliases = c.ItemMaster.ItemAliases.Select(
                    i => new FlatItemAlias
                    {
                        Id = i.Id,
                        Value = i.Value,
                        Quantity = c.ItemMaster.ItemMetadataList.Where(m => m.ItemAliasId == i.Id).Select(ml => ml.Quantity).FirstOrDefault()
                    })
            }).ToListAsync().ConfigureAwait(false);

        // An empty list is returned when no task passes the filters.
        return tasks ?? new();
    }
}
