/*
 * Builds the list of replenishment tasks a user can work on and deletes tasks that have no
 * remaining need. The user must exist and belong to a user group, and when that group restricts
 * replen pick by area, tasks are narrowed to the user's areas. The loaded tasks feed both the
 * aggregate need lookup and a sum of back-stock and reserve inventory per item. Each task's need
 * then comes from its item's min and max quantities, open order sums and available inventory.
 * Tasks with a positive need are returned as LegacyAvailableReplenTask rows, and the rest are
 * removed in one bulk delete before returning.
 */
using ErrorOr;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    /// <summary>
    /// Returns NotFound when settings or the user are missing, and Conflict when the user has no
    /// group or is area-restricted but has no areas; otherwise it returns a list, which may be
    /// empty.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<LegacyAvailableReplenTask>>> GetAvailableTaskByTypeAsync(int userId, string taskIds)
    {
        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (appSettings is null)
            return Error.NotFound(description: "Could not resolve app settings.");

        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound(description: "Could not find user.");
        if (user.UserGroup is null)
            return Error.Conflict(description: "User not assigned to a user group.");

        // Tasks are read without change tracking, so removing tasks with no need is done by the
        // set-based delete at the end. The includes load the item, location and zone fields copied
        // into each result row.
        var query = _db.ReplenishmentTasks.AsNoTracking()
                                          .Include(rt => rt.ItemMaster)
                                          .Include(rt => rt.Location)
                                          .Include(rt => rt.Location).ThenInclude(l => l.Zone)
                                          .Where(TasksAreAvailable());

        // If restricted by area, gather areas and filter tasks
        IEnumerable<int> userAreaIds = Array.Empty<int>();
        // Only an explicit true turns on the area filter.
        var restrictByArea = user.UserGroup.ReplenPickSettings.RestrictReplenPickByArea;
        if (restrictByArea == true)
        {
            userAreaIds = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);
            // An area-restricted user with no areas gets a Conflict instead of a query that would
            // match nothing.
            if (userAreaIds.Count() > 0)
                query = query.Where(TasksInAreas(userAreaIds));
            else
                return Error.Conflict(description: "Replen pick is restricted by area and the user does not belong to any areas.");
        }

        var resultQuery = await query.ToListAsync().ConfigureAwait(false);

        // Returning here skips the need and inventory queries when no task is available.
        if (resultQuery.Count == 0)
            return Array.Empty<LegacyAvailableReplenTask>();

        // Gather item ids and mapping of back-stock locations
        List<int> itemIds = new();
        List<ItemMaster> items = new();
        var backstockIdMap = new Dictionary<int, int>();

        foreach (var task in resultQuery)
        {
            var item = task.ItemMaster;
            if (item is not null)
            {
                items.Add(item);
                itemIds.Add(item.Id);

                // The map is keyed by item id, so when several tasks share an item the last task's
                // location wins. Only items whose task has a location get an entry, and those keys
                // limit the inventory query below.
                if (task.LocationId is int lid)
                {
                    backstockIdMap[item.Id] = lid;
                }
            }
        }

        // Load needs
        var needs = await GetAggregateNeedDataAsync(new GetAggregateNeedData
        {
            RestrictByArea = restrictByArea,
            UserAreaIds = userAreaIds
        }, resultQuery).ConfigureAwait(false);

        // Get inventory for back-stock locations
        var inventory = await _db.Inventories
                                         .Where(i =>
                                         backstockIdMap.Keys.Contains(i.ItemMasterId) &&
                                             (i.Location.LocType == LocationType.BackStock || i.Location.LocType == LocationType.Reserve))
                                         .GroupBy(i => i.ItemMasterId)
                                         .Select(g => new { g.Key, TotalQty = g.Sum(i => i.Quantity) })
                                         .ToDictionaryAsync(g => g.Key, g => new { g.TotalQty })
                                         .ConfigureAwait(false);

        var toDelete = new List<int>();
        var result = new List<LegacyAvailableReplenTask>();
        foreach (var task in resultQuery)
        {

            int areaMin;
            int areaMax;

            // For Min-Max task, use Area quantities from ItemMaster
            // For PRL task, use Pickface quantities from ItemMaster
            if (task.InventoryNeedCalculationType == ReplenInventoryNeedCalculationType.Area)
            {
                // Area-type tasks use the item's area quantities and every other type uses
                // pickface quantities. A task without an ItemMaster gets a min and max of 0.
                areaMin = task.ItemMaster?.AreaMinQuantity ?? 0;
                areaMax = task.ItemMaster?.AreaMaxQuantity ?? 0;
            }
            else
            {
                areaMin = task.ItemMaster?.PickfaceMinQuantity ?? 0;
                areaMax = task.ItemMaster?.PickfaceMaxQuantity ?? 0;
            }

            // Items missing from the need dictionaries count as 0 open orders and 0 available
            // stock.
            var openSum = 0;
            if (needs.OpenOrderSums.ContainsKey(task.ItemMasterId))
            {
                openSum = needs.OpenOrderSums[task.ItemMasterId];
            }
            var available = 0;
            if (needs.AvailableInventorySums.ContainsKey(task.ItemMasterId))
            {
                available = needs.AvailableInventorySums[task.ItemMasterId].AvailableQuantity;
            }
            // A manually specified need bypasses GetNeed. For example, a manual task with
            // NeededQuantity 0 still falls below 1 and is queued for deletion.
            var need = task.ManuallySpecifiedNeedQuantity ? task.NeededQuantity : GetNeed(areaMin, areaMax, available, openSum);
            // Delete this task if need is 0 or negative
            if (need < 1)
            {
                toDelete.Add(task.Id);
                continue;
            }

            // Back-stock quantity
            var backStockQty = inventory.ContainsKey(task.ItemMasterId) ? inventory[task.ItemMasterId].TotalQty : 0;

            // A missing location name becomes "Not Set", a missing pick sequence becomes 0, and
            // other missing text becomes an empty string.
            result.Add(new LegacyAvailableReplenTask
            {
                Id = task.Id,
                Priority = task.Priority,
                NeededQty = need,
                LocationId = task.LocationId,
                LocationName = task.Location?.Name ?? "Not Set",
                LocationPickSeq = task.Location?.PickSequence ?? 0,
                LocZone = task.Location?.Zone?.Name ?? string.Empty,
                ItemId = task.ItemMasterId,
                ItemNumber = task.ItemMaster?.ItemNumber ?? string.Empty,
                ItemDesc = task.ItemMaster?.ItemDescription ?? string.Empty,
                ItemImageUrl = task.ItemMaster?.ImageUrl ?? string.Empty,
                ItemCaseQty = task.ItemMaster?.CaseQuantity
            });
        }

        if (toDelete.Any())
        {
            // Runs a single DELETE in the database without SaveChanges. The deleted tasks were
            // already left out of the result.
            await _db.ReplenishmentTasks
                     .Where(t => toDelete.Contains(t.Id))
                     .ExecuteDeleteAsync()
                     .ConfigureAwait(false);
        }

        return result;
    }
}
