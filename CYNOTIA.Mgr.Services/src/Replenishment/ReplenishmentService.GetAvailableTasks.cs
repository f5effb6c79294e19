/*
 * Builds the list of replenishment tasks a user may work on now and removes tasks that no longer
 * need stock. It checks the settings, the user and the user's group first. It then loads available
 * tasks, narrowed to the user's zones when that restriction applies, and works out each task's
 * need from aggregate open-order and inventory sums. Tasks with a need of at least one are
 * returned. The rest are removed in one bulk delete that runs straight against the database,
 * outside the change tracker.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using ErrorOr;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment;

public partial class ReplenishmentService : IReplenishmentService
{
    public async Task<ErrorOr<IEnumerable<AvailableReplenTask>>> GetAvailableTasksAsync(int userId)
    {
        // Each guard returns a distinct error before any task query runs, so a missing settings
        // row, user or user group never reaches the database reads below.
        var appSettings = await appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (appSettings == null)
        {
            return ReplenishmentErrors.AppSettingsNotResolved;
        }

        var user = await userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user == null)
        {
            return ReplenishmentErrors.UserNotFound;
        }

        if (user.UserGroup == null)
        {
            return ReplenishmentErrors.UserGroupMissing;
        }

        IQueryable<ReplenishmentTask> baseQuery = dbContext.ReplenishmentTasks
            .AsNoTracking()
            .Include(rt => rt.ItemMaster)
            .Include(rt => rt.Location)
            .Include(rt => rt.Location.Zone)
            .Where(TasksAreAvailable());

        IEnumerable<int> userZoneIds = [];
        // The zone filter applies only when the group setting is on and the user has at least one
        // zone. A restricted user with no zones gets no zone filter and so sees tasks from every
        // zone.
        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByZone)
        {
            userZoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);
            if (userZoneIds.Any())
            {
                baseQuery = baseQuery
                    .Where(TasksInZones(userZoneIds));
            }
        }

        List<ReplenishmentTask> tasks = await baseQuery
            .ToListAsync()
            .ConfigureAwait(false);

        // An empty result returns at once, skipping the aggregate lookups and the delete.
        if (tasks.Count == 0)
        {
            return Array.Empty<AvailableReplenTask>();
        }

        var itemIds = new List<int>();
        var items = new List<ItemMaster>();
        // Keyed by item id, so when several tasks share an item, the last task's location wins.
        var backstockIdMap = new Dictionary<int, int>();
        foreach (var task in tasks)
        {
            var item = task.ItemMaster;
            if (item != null)
            {
                items.Add(item);
                itemIds.Add(item.Id);
                if (task.LocationId.HasValue)
                {
                    backstockIdMap[item.Id] = task.LocationId.Value;
                }
            }
        }

        // RestrictByZone repeats the condition used for the query filter, so the aggregate sums
        // cover the same zones as the tasks.
        var aggregateNeedData = await GetAggregateNeedDataAsync(new GetAggregateNeedData
            {
                RestrictByZone = user.UserGroup.ReplenPickSettings.RestrictReplenPickByZone && userZoneIds.Any(),
                UserZoneIds = userZoneIds
            },
            tasks).ConfigureAwait(false);

        var inventoryIdsInBackstockLocations = await dbContext.Inventories
            .Where(i => backstockIdMap.Keys.Contains(i.ItemMasterId)
                        && i.Location != null
                        && (i.Location.LocType == LocationType.BackStock
                            || i.Location.LocType == LocationType.Pick))
            .GroupBy(i => i.ItemMasterId)
            .Select(g => new
            {
                g.Key,
                TotalQuantity = g.Sum(i => i.Quantity)
            })
            .ToDictionaryAsync(
                g => g.Key,
                g => new { g.TotalQuantity })
            .ConfigureAwait(false);

        var toDelete = new List<int>();
        var readyToReplenTasks = new List<AvailableReplenTask>();
        foreach (var task in tasks)
        {
            // A task without a loaded item gets min and max of 0. Missing order or inventory sums
            // also count as 0.
            int minQuantity = task.ItemMaster?.PickfaceMinQuantity ?? 0;
            int maxQuantity = task.ItemMaster?.PickfaceMaxQuantity ?? 0;
            int orderSums = 0;
            if (aggregateNeedData.OpenOrderSums.TryGetValue(task.ItemMasterId, out var orderSum))
            {
                orderSums = orderSum;
            }

            int availableQty = 0;
            if (aggregateNeedData.AvailableInventorySums
                    .TryGetValue(task.ItemMasterId, out var availableInventory))
            {
                availableQty = availableInventory.AvailableQuantity;
            }

            // A manually specified need is used exactly as stored. Otherwise GetNeed derives it
            // from the pickface limits and the summed available inventory and open order
            // quantities.
            var need = task.ManuallySpecifiedNeedQuantity
                ? task.NeededQuantity
                : GetNeed(
                    pickfaceMinQuantity: minQuantity,
                    pickfaceMaxQuantity: maxQuantity,
                    sumAvailableInventoryQuantity: availableQty,
                    sumAvailablePickOrderQuantity: orderSums);

            // Any need below one, such as 0 or a negative value, marks the task for deletion
            // instead of returning it.
            if (need < 1)
            {
                toDelete.Add(task.Id);
            }
            else
            {
                readyToReplenTasks.Add(new AvailableReplenTask
                {
                    Id = task.Id,
                    Priority = task.Priority,
                    NeededQuantity = need,
                    LocationId = task.LocationId,
                    LocationName = task.Location?.Name ?? "Not Set",
                    LocationPickSeq = task.Location?.PickSequence ?? 0,
                    LocationZone = task.Location?.Zone?.Name ?? string.Empty,
                    ItemId = task.ItemMasterId,
                    ItemNumber = task.ItemMaster?.ItemNumber ?? string.Empty,
                    ItemDesc = task.ItemMaster?.ItemDescription ?? string.Empty,
                    ItemImageUrl = task.ItemMaster?.ImageUrl ?? string.Empty,
                    ItemCaseQuantity = task.ItemMaster?.CaseQuantity
                });
            }
        }

        // Deletion happens only after every task is classified, and all marked ids go out in a
        // single statement.
        if (toDelete.Count > 0)
        {
            await dbContext.ReplenishmentTasks
                .Where(t => toDelete.Contains(t.Id))
                .ExecuteDeleteAsync()
                .ConfigureAwait(false);
        }

        // Tasks come back in query order. No sorting by priority or pick sequence happens here.
        return readyToReplenTasks;
    }
}
