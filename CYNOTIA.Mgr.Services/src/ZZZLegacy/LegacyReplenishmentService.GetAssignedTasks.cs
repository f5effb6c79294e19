/*
 * Loads the replenishment tasks assigned to a device for a user, works out how much each task
 * still needs, and returns the tasks that still need stock with inventory, alias and lot details.
 * Tasks are read without tracking, and the need-data, inventory totals and alias lookups are
 * gathered in bulk before the per-task loop builds the response in memory. Database writes happen
 * only after the response list is built. Tasks whose need falls below one are deleted, and the
 * other tasks that were not yet in process are switched to InProcess with one shared timestamp.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.Shared.Models;
using Mediator;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    /// <summary>
    /// Gets the available replenishment tasks for the rando.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<LegacyAssignedReplenTask>>> GetAssignedTasksAsync(int userId, int deviceId)
    {
        // Only the presence of app settings is checked; the returned settings object is not used
        // anywhere else in this method.
        if (await _appSettingsService.GetSettingsAsync().ConfigureAwait(false) is null) return Error.NotFound("General.NotFound", "Could not resolve app settings.");
        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);

        // Reject if user is null
        if (user is null) return Error.NotFound("General.NotFound", "Could not find user.");
        // Verify user is assigned a user group.
        if (user.UserGroup is null) return Error.Conflict("General.Conflict", "User not assigned to a user group.");

        // Location is included twice because each ThenInclude continues only the chain of the
        // Include just before it, so Zone and Inventories each need their own path. The
        // TasksAreAssignedTo predicate for deviceId narrows the set.
        var baseQuery = _db.ReplenishmentTasks.AsNoTracking()
            .Include(rt => rt.ItemMaster)
            .Include(rt => rt.Location)
            .ThenInclude(l => l!.Zone)
            .Include(rt => rt.Location)
            .ThenInclude(l => l!.Inventories)
            .Where(TasksAreAssignedTo(deviceId));

        // Starts empty so the need-data request below still gets a non-null list when area
        // restriction is off.
        IEnumerable<int> userAreaIds = Array.Empty<int>();

        // only those tasks in the areas the user is a part of.
        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByArea)
        {
            userAreaIds = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);

            // With restriction on, an empty area list is an error rather than an empty result.
            // Otherwise the user would silently receive no tasks at all.
            if (userAreaIds.Count() > 0)
            {
                baseQuery = baseQuery.Where(TasksInAreas(userAreaIds));
            }
            else
            {
                return Error.Conflict("General.Conflict", "Replen pick is restricted by area and the user does not belong to any areas.");
            }
        }

        // The query runs here; every filter added above is part of the SQL.
        var asssignedTasks = await baseQuery.ToListAsync().ConfigureAwait(false);

        // Returning early here skips all the lookups and all the deletes and status updates.
        if (asssignedTasks.Count == 0) return Array.Empty<LegacyAssignedReplenTask>();

        // Collect items.
        var itemIds = new List<int>();
        var items = new List<ItemMaster>();
        var backstockIdMap = new Dictionary<int, int>();
        // backstockIdMap is keyed by item id, so when two tasks share an item the later task's
        // location wins. For example, item 7 on tasks at locations 10 then 12 ends as 7→12. Tasks
        // without a loaded ItemMaster add nothing to these lists.
        foreach (var task in asssignedTasks)
        {
            var item = task.ItemMaster;

            if (item is not null)
            {
                items.Add(item);
                itemIds.Add(item.Id);

                if (task.LocationId is not null)
                {
                    var val = task.LocationId.Value;
                    backstockIdMap[item.Id] = val;
                }
            }
        }

        // Need data is gathered once for all tasks, using the same area restriction and area ids
        // as the task query.
        var needData = await GetAggregateNeedDataAsync(new()
        {
            RestrictByArea = user.UserGroup.ReplenPickSettings.RestrictReplenPickByArea,
            UserAreaIds = userAreaIds
        }, asssignedTasks).ConfigureAwait(false);

        // Totals quantity per item across every location of these two types, whatever location the
        // task points at.
        var bstockInvResults = await _db.Inventories.Where(i => backstockIdMap.Keys.Contains(i.ItemMasterId) &&
                                                                        (
                                                                            (int)i.Location!.LocType == 6 || // Backstock...
                                                                            (int)i.Location!.LocType == 4 // or a pick location.
                                                                        )
                                                                )
                                  .GroupBy(i => i.ItemMasterId)
                                  .Select(g => new { g.Key, TotalQty = g.Sum(i => i.Quantity) })
                                  .ToDictionaryAsync(g => g.Key, g => g.TotalQty).ConfigureAwait(false);

        // Item and location are matched as two separate sets, not as pairs. If item 7's task is at
        // location 10 and item 9's task is at location 20, any item 7 stock at location 20 is also
        // counted.
        var allLocResults = await _db.Inventories.Where(i => backstockIdMap.Keys.Contains(i.ItemMasterId) &&
                                                                   i.LocationId.HasValue &&
                                                                   backstockIdMap.Values.Contains(i.LocationId!.Value) &&
                                                                   i.Location != null &&
                                                                   (
                                                                        (int)i.Location!.LocType == 6 || // Backstock...
                                                                        (int)i.Location!.LocType == 4 // or a pick location.
                                                                    )
                                                            )
                            .GroupBy(i => i.ItemMasterId)
                            .Select(g => new { g.Key, TotalQty = g.Sum(i => i.Quantity) })
                            .ToDictionaryAsync(g => g.Key, g => g.TotalQty).ConfigureAwait(false);

        // Grouping by Id gives one entry per item, holding all of its aliases and all of its
        // metadata rows.
        var productAliasResults = await _db.ItemMasters.AsNoTracking()
                .Include(im => im.ItemAliases)
                .Include(im => im.ItemMetadataList)
                .Where(i => itemIds.Contains(i.Id))
                .GroupBy(i => i.Id)
                .Select(g => new
                {
                    g.Key,
                    Aliases = g.SelectMany(i => i.ItemAliases),
                    Metadata = g.SelectMany(i => i.ItemMetadataList)
                }).ToDictionaryAsync(g => g.Key, g => g).ConfigureAwait(false);

        var toDelete = new List<int>();
        var assignedNotInProcess = new List<int>();
        var assignedTasksResponse = new List<LegacyAssignedReplenTask>();
        foreach (var task in asssignedTasks)
        {
            // Tasks are added here before the need check, so a task deleted below is also listed.
            // The update later finds no row for it because the delete runs first.
            if (task.Status != WorkQueueTaskStatus.InProcess) assignedNotInProcess.Add(task.Id);

            var minReq = 0;
            var maxReq = 0;

            // The calculation type decides whether the area or the pickface min/max drive the
            // need. A missing ItemMaster gives 0 for both.
            if (task.InventoryNeedCalculationType == ReplenInventoryNeedCalculationType.Area)
            {
                minReq = task.ItemMaster?.AreaMinQuantity ?? 0;
                maxReq = task.ItemMaster?.AreaMaxQuantity ?? 0;
            }
            else
            {
                minReq = task.ItemMaster?.PickfaceMinQuantity ?? 0;
                maxReq = task.ItemMaster?.PickfaceMaxQuantity ?? 0;
            }

            var currOrders = 0;

            if (needData.OpenOrderSums.ContainsKey(task.ItemMasterId))
            {
                currOrders = needData.OpenOrderSums[task.ItemMasterId];
            }

            var on_hand = 0;

            if (needData.AvailableInventorySums.ContainsKey(task.ItemMasterId))
            {
                on_hand = needData.AvailableInventorySums[task.ItemMasterId].AvailableQuantity;
            }

            // A manually specified need is used as stored and bypasses GetNeed entirely.
            var need = task.ManuallySpecifiedNeedQuantity ? task.NeededQuantity : GetNeed(minReq, maxReq, on_hand, currOrders);

            // A need of zero or less removes the task from the response and queues it for
            // deletion.
            if (need < 1)
            {
                toDelete.Add(task.Id);
                continue;
            }

            // When no total exists, bstock is left at 0.
            bstockInvResults.TryGetValue(task.ItemMasterId, out var bstock);
            var locQty = 0;

            if (allLocResults.TryGetValue(task.ItemMasterId, out var availInAssigndLoc))
            {
                locQty = availInAssigndLoc;
            }

            List<FlatItemAlias> aliases = [];

            // Items without aliases get an empty alias list rather than null.
            if (productAliasResults.ContainsKey(task.ItemMasterId))
            {
                foreach (var alias in productAliasResults[task.ItemMasterId].Aliases)
                {
                    // Quantity comes from the first metadata row linked to this alias, or 0 when
                    // none exists.
                    aliases.Add(new()
                    {
                        Id = alias.Id,
                        ItemId = task.ItemMasterId,
                        Description = string.Empty,
                        Value = alias.Value,
                        Quantity = productAliasResults[task.ItemMasterId].Metadata
                                    .Where(m => m.ItemAliasId == alias.Id).Select(m => m.Quantity).FirstOrDefault()
                    });
                }
            }

            var requireLot = task.ItemMaster?.RequireLotNumber == true;

            // QtyNotTrackedByLot sums only this item's lot-less inventory at the task's location.
            // AvailableLots is awaited inside the loop, one task at a time, and is empty when the
            // task has no location.
            assignedTasksResponse.Add(new()
            {
                Id = task.Id,
                Priority = task.Priority,
                ReqQty = need,
                OpenOrderQty = currOrders,
                LocQty = locQty,
                LocationId = task.LocationId,
                LocationName = task.Location?.Name ?? "Not Set",
                LocationPickSeq = task.Location?.PickSequence ?? 0,
                LocZone = task.Location?.Zone?.Name ?? string.Empty,
                ItemId = task.ItemMasterId,
                ItemNumber = task.ItemMaster?.ItemNumber ?? string.Empty,
                ItemDesc = task.ItemMaster?.ItemDescription ?? string.Empty,
                ItemImageUrl = task.ItemMaster?.ImageUrl ?? string.Empty,
                ItemCaseQty = task.ItemMaster?.CaseQuantity,
                RequireLotNumber = requireLot,
                LotNumber = string.Empty,
                QtyNotTrackedByLot = task.Location?.Inventories?.Where(i => i.ItemMasterId == task.ItemMasterId && i.LotId == null).Sum(i => i.Quantity) ?? 0,
                NewlyTrackedLot = false,
                LotExpirationDateTime = string.Empty,
                AvailableLots = task.LocationId is not null ? await GetExstingLots(task.ItemMasterId, task.LocationId.Value) : [],
                ItemAliases = aliases
            });
        }

        // Delete ignored tasks.
        if (toDelete.Count > 0)
        {
            // ExecuteDeleteAsync runs straight against the database without SaveChanges, which
            // suits entities loaded with AsNoTracking.
            await _db.ReplenishmentTasks.Where(t => toDelete.Contains(t.Id)).ExecuteDeleteAsync().ConfigureAwait(false);
        }

        if (assignedNotInProcess.Count > 0)
        {
            // Read once so every updated task gets the same UpdatedDateTime.
            var now = DateTime.UtcNow;

            // The bulk update writes in a single statement. Tasks already InProcess keep their
            // earlier UpdatedDateTime.
            await _db.ReplenishmentTasks.Where(q => assignedNotInProcess.Contains(q.Id))
                .ExecuteUpdateAsync(p => p
                    .SetProperty(b => b.Status, e => WorkQueueTaskStatus.InProcess)
                    .SetProperty(b => b.UpdatedDateTime, e => now)
                ).ConfigureAwait(false);
        }

        // The list keeps the order in which the query returned the tasks, minus those deleted for
        // lack of need.
        return assignedTasksResponse;
    }
}
