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
            .Include(q => q.Location)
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

        if (assignTaskErr.Value == 0)
        {
            return Error.Conflict("General.Conflict", "Could not assign task.");
        }

        // Success, no error
        return task.Id;
    }

#if LEGACY_REPLEN_OTHER_MODEL // written against another model; see README
    /// <summary>
    /// Aggregates all letters together. If the user provides multiple letter, we will sum them together, and return replenish tasks
    /// that include any of the included letters.
    /// 
    /// This is a bit of a cheat, because assigning directly to a task will not make it assign to that specific letter.
    /// </summary>
    private async Task<ReplenAggregateNeedData> GetAggregateNeedDataAsync(
        GetAggregateNeedData data,
        List<ReplenishmentTask> tasks)
    {
        ArgumentNullException.ThrowIfNull(data);

        // No items given means no work; an empty result is returned before any query.
        if (data.RemainderIds.Any() != true)
        {
            return new ReplenAggregateNeedData();
        }

        IEnumerable<int> homeLocIds = [];

        // Home locations are only gathered when CycleMinimum is set; they feed the NonHome filter,
        // which otherwise excludes nothing.
        if (data.CycleMinimum == true)
        {
            homeLocIds = await _db.ReplenLines
                .Where(rl => data.RemainderIds.Contains(rl.ItemId))
                .Select(rl => rl.HomeLocationId)
                .Distinct()
                .ToArrayAsync()
                .ConfigureAwait(false);
        }

        var eligibleItemIds = await CalculateEligibleItemsFromBackstock(new CalculateEligibleItemsFromBackstockData()
        {
            DepleteStrategy = data.DepleteStrategy,
            ItemIds = data.RemainderIds,
            HomeLocIds = homeLocIds,
            NeedCalc = data.NeedCalc,
            FilterToAreas = data.FilterToAreas,
            FilterToZones = data.FilterToZones,
            AreaIds = data.AreaIds,
            ZoneIds = data.ZoneIds,
        })
            .ConfigureAwait(false);
        var items = await _db.ItemMasters
            .Include(i => i.ItemPreferencesReplen)
            .Include(i => i.ItemPreferencesConsolidate)
            .Where(i => eligibleItemIds.Contains(i.Id))
            .ToListAsync()
            .ConfigureAwait(false);

        // Only unallocated stock in regular locations counts, and the bad-inventory location is
        // left out.
        var aggregateInv = await _db.Inventories
            .AsNoTracking()
            .Include(i => i.Location)
            .Include(i => i.Item)
                .ThenInclude(i => i.ItemPreferencesConsolidate)
            .Where(i => i.IsAllocated == false
                && i.LocationId != null
                && i.Location!.LocType == LocationType.Regular
                && i.Location!.Name != WMS.Runtime.Managers.ManagerConstants.BadInventoryLoc
                && eligibleItemIds.Contains(i.ItemMasterId))
            .ToListAsync()
            .ConfigureAwait(false);

        var aggregateInvByItemId = aggregateInv
            .GroupBy(i => i.ItemMasterId)
            .ToDictionary(g => g.Key, g => g.Sum(i => i.Quantity));

        var aggInvByItemIdToPutaway = aggregateInv
            .Where(i => i.Location!.IsPutawayOnly == true)
            .GroupBy(i => i.ItemMasterId)
            .ToDictionary(g => g.Key, g => g.Sum(i => i.Quantity));

        var aggregateOpenOrders = await _db
            .OrderDetails
            .Where(od => od.OrderType == OrderType.Order
                && od.Status != OrderStatus.Complete
                && eligibleItemIds.Contains(od.ItemMasterId))
            .GroupBy(od => od.ItemMasterId)
            .Select(g => new
            {
                ItemMasterId = g.Key,
                OpenOrderQty = g.Sum(od => od.OrderedQuantity - (od.AllocatedQuantity + od.DeAllocatedQuantity)),
            })
            .ToDictionaryAsync(x => x.ItemMasterId, x => x.OpenOrderQty)
            .ConfigureAwait(false);

        // Reserved per item is the headroom left in each open task's home location, MaxQty minus
        // QuantityEach, summed over Idle, Assigned and Balancing tasks.
        var replenTaskQuantityReserved = await _db.ReplenishmentTasks
            .AsNoTracking()
            .Where(t => t.LPNId == null && (t.Status == WorkQueueTaskStatus.Idle || 
                t.Status == WorkQueueTaskStatus.Assigned ||
                t.Status == WorkQueueTaskStatus.Balancing))
            .GroupBy(t => t.ItemId)
            .Select(g => new
            {
                ItemMasterId = g.Key,
                Reserved = g.Sum(r => r.HomeLocation!.MaxQty - r.QuantityEach),
            })
            .ToDictionaryAsync(x => x.ItemMasterId, x => x.Reserved)
            .ConfigureAwait(false);

        var aggregateNeedData = new ReplenAggregateNeedData();
        foreach (var item in items)
        {
            var availableInvQty = aggregateInvByItemId.TryGetValue(item.Id!.Value, out int invQty)
                ? invQty
                : 0;
            var openOrderQty = aggregateOpenOrders.TryGetValue(item.Id!.Value, out int orderQty)
                ? orderQty
                : 0;

            var taskReservedQty = replenTaskQuantityReserved.TryGetValue(item.Id!.Value, out int reservedQty)
                ? reservedQty
                : 0;

            // A task whose QuantityEach exceeds its home location MaxQty makes the reserved sum
            // negative; it is clamped so it never adds stock.
            if(taskReservedQty < 0)
            {
                taskReservedQty = 0;
            }

            // Stock already promised to open replen tasks without an LPN is not counted as
            // available, so the same shortfall is not filled twice.
            availableInvQty -= taskReservedQty;

            // Need is triggered either by falling below a positive Min or by stock not covering
            // open orders; Min of 0 disables the first test.
            if (item.ItemPreferencesReplen.Min > 0 && availableInvQty < item.ItemPreferencesReplen.Min
                || availableInvQty < openOrderQty)
            {
                // Same rule as GetNeed. Max above 1 refills to Max, otherwise Min plus open
                // orders, otherwise open orders alone. Example: Max 0, Min 10, orders 4, available
                // 6 gives 10 + 4 - 6 = 8.
                var aggregateNeed = item.ItemPreferencesReplen.Max > 1
                    ? item.ItemPreferencesReplen.Max - availableInvQty
                    : (item.ItemPreferencesReplen.Min > 0
                        ? item.ItemPreferencesReplen.Min + openOrderQty - availableInvQty
                        : openOrderQty - availableInvQty);

                if (aggregateNeed > 0)
                {
                    // Stock already sitting in putaway-only locations is on its way to being
                    // available, so it is taken off the need. Example: need 30 with 12 in
                    // putaway-only leaves 18.
                    var cleanedNeed = aggregateNeed - aggInvByItemIdToPutaway.GetValueOrDefault(item.Id!.Value, 0);

                    if (cleanedNeed <= 0)
                    {
                        continue;
                    }

                    var itemTasks = new List<ReplenishmentTask>();
                    var remainder = 0;

                    if (cleanedNeed > 1 && tasks.Count > 0)
                    {
                        // A lot size below 1 is treated as 1 so the modulo and divisions below
                        // never divide by zero.
                        var smallestLotSize = item.ItemPreferencesConsolidate.LotSize < 1
                            ? 1
                            : item.ItemPreferencesConsolidate.LotSize;
                        var remainingNeed = cleanedNeed;
                        // sortAssigning is the part of the need that does not fill a whole lot.
                        // Example: need 23 with lot size 10 gives 3; when it is 0 no task search
                        // runs.
                        var sortAssigning = remainingNeed % smallestLotSize;
                        var taskFound = sortAssigning == 0;
                        var currentTask = 0;

                        // Looks through the passed tasks for one of this item whose QuantityEach
                        // equals the odd part. After each full pass without a match the odd part
                        // is lowered by one, so the loop searches for smaller quantities until a
                        // match is found or remainingNeed reaches 0.
                        if (taskFound == false)
                        {
                            //Find tasks matching the lot size
                            while (remainingNeed > 0)
                            {
                                if (currentTask < tasks.Count)
                                {
                                    var task = tasks[currentTask];

                                    if (task.ItemId == item.Id && task.QuantityEach == sortAssigning)
                                    {
                                        taskFound = true;
                                        // Whole lots that still fit in the remaining need.
                                        // Example: remaining 23, lot 10 gives 20.
                                        var quantityAssigned = (int)(Math.Floor((double)remainingNeed / smallestLotSize) * smallestLotSize);

                                        itemTasks.Add(task);
                                        remainingNeed -= sortAssigning;
                                        // The matched task's quantity is rounded up to whole lots
                                        // before being taken off the need. Example: QuantityEach
                                        // 3, lot 10 takes 10 off.
                                        cleanedNeed -= (int)(Math.Ceiling((double)task.QuantityEach / smallestLotSize) * smallestLotSize);

                                        if (cleanedNeed < 0)
                                        {
                                            cleanedNeed = 0;
                                        }

                                        if (quantityAssigned > 0)
                                        {
                                            //remove one cap
                                            var remainingCap = task.HomeLocation!.MaxQty - task.QuantityEach;

                                            if (remainingCap > quantityAssigned)
                                            {
                                                task.QuantityEach += quantityAssigned;

                                                itemTasks.Add(task);
                                                remainder += quantityAssigned;
                                                sortAssigning -= quantityAssigned;
                                            }
                                            else
                                            {
                                                task.QuantityEach += remainingCap;

                                                itemTasks.Add(task);
                                                remainder += remainingCap;
                                                sortAssigning -= remainingCap;
                                            }
                                        }
                                        // Skips the increment so the same index is checked again
                                        // with the updated values.
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (!taskFound && sortAssigning > 0)
                                    {
                                        sortAssigning--;
                                    }
                                    else if (!taskFound)
                                    {
                                        break;
                                    }

                                    currentTask = 0;
                                }
                                currentTask++;
                            }
                        }
                        // When the quantity added to tasks covers the whole remaining need, the
                        // task list is cleared so the remainder carries no tasks.
                        if (remainder == cleanedNeed)
                        {
                            itemTasks = new List<ReplenishmentTask>();
                        }
                    }

                    aggregateNeedData.Remainders.Add(new ReplenRemainder
                    {
                        NeedQty = cleanedNeed,
                        OutHomeLocTasks = itemTasks,
                        ItemId = (int)item.Id,
                        SmallestLotSize = item.ItemPreferencesConsolidate.LotSize
                    });
                }
            }
        }

        return aggregateNeedData;
    }

    /// <summary>
    /// Run a query on the backstock contents of the system. The need calculation, area/zone filters
    /// and deplete strategy control what items get returned.
    /// </summary>
    private async Task<IEnumerable<int>> CalculateEligibleItemsFromBackstock(
        CalculateEligibleItemsFromBackstockData data)
    {
        // Only regular and backstock locations are considered before the need-calculation filters
        // narrow them.
        var aggregateInv = _db.Inventories
            .Include(i => i.Location)
            .Where(i => data.ItemIds.Contains(i.ItemMasterId)
                && (i.Location!.LocType == LocationType.Regular || i.Location!.LocType == LocationType.BackStock));

        //Inventory types get checked
        switch (data.NeedCalc)
        {
            case ReplenInventoryNeedCalculationType.Aisle:
                aggregateInv = aggregateInv
                    .Where(i => i.Location!.Area != null && i.Location.Area.AreaType == AreaType.Aisle);
                break;
            case ReplenInventoryNeedCalculationType.Zone:
                aggregateInv = aggregateInv
                    .Where(i => i.Location!.Zone != null && i.Location.Zone.Type == ZoneType.Picking);
                break;
            case ReplenInventoryNeedCalculationType.NonHome:
                aggregateInv = aggregateInv
                    .Where(i => i.LocationId == null || !data.HomeLocIds.Contains((int)i.LocationId));
                break;
            default:
                break;
        }

        //Filter to areas or zones
        if (data.FilterToAreas)
        {
            aggregateInv = aggregateInv
                .Where(i => i.Location!.AreaId != null && data.AreaIds.Contains((int)i.Location.AreaId));
        }
        else if (data.FilterToZones)
        {
            aggregateInv = aggregateInv
                .Where(i => i.Location!.ZoneId != null && data.ZoneIds.Contains((int)i.Location.ZoneId));
        }

        // FIFO, LIFO and RANDOM all return the same distinct item ids; an unlisted strategy
        // returns no items.
        switch (data.DepleteStrategy)
        {
            case ReplenBackstockDepletionStrategy.FIFO:
                return await aggregateInv
                    .GroupBy(od => od.ItemMasterId)
                    .Select(g => g.Key)
                    .ToArrayAsync()
                    .ConfigureAwait(false);
            case ReplenBackstockDepletionStrategy.LIFO:
                return await aggregateInv
                    .GroupBy(od => od.ItemMasterId)
                    .Select(g => g.Key)
                    .ToArrayAsync()
                    .ConfigureAwait(false);
            case ReplenBackstockDepletionStrategy.RANDOM:
                return await aggregateInv
                    .GroupBy(od => od.ItemMasterId)
                    .Select(g => g.Key)
                    .ToArrayAsync()
                    .ConfigureAwait(false);
        }

        // An unhandled strategy yields no eligible items, so callers build no need for them.
        return [];
    }

    /// <summary>
    /// This method will create an aggregate need dictionary that will associate
    /// the items with their eligible backstock inventory.
    /// </summary>
    private async Task<Dictionary<int, Inventory[]>> GetAggregateBackstockDataAsync(GetAggregateBackstockData data)
    {
        var aggBackstock = new Dictionary<int, Inventory[]>();

        if (data.NeededItems.Any() != true)
        {
            return aggBackstock;
        }

        IEnumerable<int> homeLocIds = [];

        if (data.CycleMinimum == true)
        {
            homeLocIds = await _db.ReplenLines
                .Where(rl => data.NeededItems.Contains(rl.ItemId))
                .Select(rl => rl.HomeLocationId)
                .Distinct()
                .ToArrayAsync()
                .ConfigureAwait(false);
        }

        //We need to filter the inventory with possible deplete strategy and area/zone restrictions,
        var eligibleItemsFromBackstock = await CalculateEligibleItemsFromBackstock(new CalculateEligibleItemsFromBackstockData()
        {
            DepleteStrategy = data.DepleteStrategy,
            ItemIds = data.NeededItems,
            HomeLocIds = homeLocIds,
            NeedCalc = data.NeedCalc,
            FilterToAreas = data.FilterToAreas,
            FilterToZones = data.FilterToZones,
            AreaIds = data.AreaIds,
            ZoneIds = data.ZoneIds,
        })
            .ConfigureAwait(false);
        // Only LPNs for items that still have eligible backstock are kept.
        var updatedItemLpns = data.Lpns.Where(l => eligibleItemsFromBackstock.Contains(l.ItemMasterId));

        if (!updatedItemLpns.Any())
        {
            return aggBackstock;
        }

        var aggInvByItemId = updatedItemLpns
            .GroupBy(i => i.ItemMasterId)
            .ToDictionary(g => g.Key, g => g.ToArray());

        // Walking the LPNs rather than the dictionary keys means only items present in data.Lpns
        // get entries; repeated items overwrite with the same array.
        foreach (var item in data.Lpns)
        {
            if (aggInvByItemId.TryGetValue(item.ItemMasterId, out Inventory[]? value))
            {
                aggBackstock[item.ItemMasterId] = value;
            }
        }

        return aggBackstock;
    }

#endif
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

#if LEGACY_REPLEN_OTHER_MODEL // written against another model; see README
    /// <summary>
    /// Suggest a putaway locations for a given item, and quantity.
    /// This mimcs the assign putaway in the RF and manager gui.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetSuggestedPutawayLocationsAsync(
        LegacyGetSuggestedPutawayLocations data
        )
    {
        var item = await _db.ItemMasters
            .Include(i => i.ItemPreferencesReplen)
            .FirstOrDefaultAsync(i => i.Number.ToLower() == data.ItemNumber.ToLower())
            .ConfigureAwait(false);

        if (item == null)
        {
            return Error.NotFound("General.NotFound", "Item not found.");
        }

        // Only home locations are candidates, and the bad-inventory location is left out.
        var query = _db.Locations.AsNoTracking().AsQueryable().Where(l => l.LocType == LocationType.HomeLocation && l.Name != WMS.Runtime.Managers.ManagerConstants.BadInventoryLoc);

        switch (data.UserType)
        {
            case SupportedLegacyUserType.Zone:
                query = query.Where(l => l.ZoneId == data.ZoneId);
                break;
            case SupportedLegacyUserType.Aisle:
                query = query.Where(l => l.AreaId == data.WorkAreaId);
                break;
            default:
                break;
        }

        var putawayCategory = LocationPutawayHelper.LocationCategoryFromStorageType(
            item.StorageType,
            data.AllowMixedLot,
            data.StrategyCategory);

        // When the reserved location is missing its id falls back to 0.
        var reallocationLocation = await _db.Locations
            .AsNoTracking()
            .Where(l => l.Name == WMS.Runtime.Managers.ManagerConstants.KillLocationReservedName)
            .Select(l => new { l.Id })
            .FirstOrDefaultAsync().ConfigureAwait(false);

        query = await LocationPutawayHelper.BuildCandidateQueryAsync(
            _db,
            query,
            item,
            putawayCategory,
            data.ExceedMaxQty,
            data.AllowMixedLot,
            data.Fefo,
            data.LotId,
            data.LotNumber,
            reallocationLocation?.Id ?? 0).ConfigureAwait(false);

        // PrioritizeOpenLocations puts locations with MaxQty 0 first; otherwise locations with a
        // set MaxQty come first. Ties go by Seq, then by least stock.
        query = data.PrioritizeOpenLocations
            ? query.OrderBy(l => l.MaxQty != 0).ThenBy(l => l.Seq).ThenBy(l => l.Inventories.Sum(i => i.Quantity))
            : query = query.OrderByDescending(l => l.MaxQty != 0).ThenBy(l => l.Seq).ThenBy(l => l.Inventories.Sum(i => i.Quantity));

        // Only the first 50 candidates are returned.
        var locations = await query.Take(50)
            .Select(l => new LegacyReplenPutawaySuggestedLocation()
            {
                Id = l.Id,
                Name = l.Name,
                QtyTypes = l.Inventories.Select(i => i.ItemMasterId).Count(),
                Qty = l.Inventories.Select(i => i.Quantity).Sum(),
            })
            .ToArrayAsync()
            .ConfigureAwait(false);

        return locations;
    }

    /// <summary>
    /// Given a few key data points, return all the putaway locations.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetAllSuggestedPutawayLocationsAsync(
        LegacyGetSuggestedPutawayLocations data
        )
    {
        var item = await _db.ItemMasters
            .Include(i => i.ItemPreferencesReplen)
            .FirstOrDefaultAsync(i => i.Number.ToLower() == data.ItemNumber.ToLower())
            .ConfigureAwait(false);

        if (item == null)
        {
            return Error.NotFound("General.NotFound", "Item not found.");
        }

        var query = _db.Locations.AsNoTracking().AsQueryable().Where(l => l.LocType == LocationType.HomeLocation && l.Name != WMS.Runtime.Managers.ManagerConstants.BadInventoryLoc);

        switch (data.UserType)
        {
            case SupportedLegacyUserType.Zone:
                query = query.Where(l => l.ZoneId == data.ZoneId);
                break;
            case SupportedLegacyUserType.Aisle:
                query = query.Where(l => l.AreaId == data.WorkAreaId);
                break;
            default:
                break;
        }

        var putawayCategory = LocationPutawayHelper.LocationCategoryFromStorageType(
            item.StorageType,
            data.AllowMixedLot,
            data.StrategyCategory);

        var reallocationLocation = await _db.Locations
            .AsNoTracking()
            .Where(l => l.Name == WMS.Runtime.Managers.ManagerConstants.KillLocationReservedName)
            .Select(l => new { l.Id })
            .FirstOrDefaultAsync().ConfigureAwait(false);

        query = await LocationPutawayHelper.BuildCandidateQueryAsync(
            _db,
            query,
            item,
            putawayCategory,
            data.ExceedMaxQty,
            data.AllowMixedLot,
            data.Fefo,
            data.LotId,
            data.LotNumber,
            reallocationLocation?.Id ?? 0).ConfigureAwait(false);

        //Return all locations in query AssistLocationResult
        var locations = await query
            .Select(l => new LegacyReplenPutawaySuggestedLocation()
            {
                Id = l.Id,
                Name = l.Name,
                QtyTypes = l.Inventories.Select(i => i.ItemMasterId).Count(),
                Qty = l.Inventories.Select(i => i.Quantity).Sum(),
            })
            .ToArrayAsync()
            .ConfigureAwait(false);

        return locations;
    }

    /// <summary>
    /// Search for empty putaway locations.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetEmptyPutawayLocationsAsync(LegacyGetEmptyPutawayLocations data)
    {
        var query = _db.Locations.AsNoTracking().AsQueryable().Where(l => l.LocType == LocationType.HomeLocation && l.Name != WMS.Runtime.Managers.ManagerConstants.BadInventoryLoc);

        switch (data.UserType)
        {
            case SupportedLegacyUserType.Zone:
                query = query.Where(l => l.ZoneId == data.ZoneId);
                break;
            case SupportedLegacyUserType.Aisle:
                query = query.Where(l => l.AreaId == data.WorkAreaId);
                break;
            default:
                break;
        }

        var reallocationLocation = await _db.Locations
            .AsNoTracking()
            .Where(l => l.Name == WMS.Runtime.Managers.ManagerConstants.KillLocationReservedName)
            .Select(l => new { l.Id })
            .FirstOrDefaultAsync().ConfigureAwait(false);
        var reallocationLocationId = reallocationLocation?.Id ?? 0;

        //Location is empty
        query = query.Where(l => l.Inventories.Count() == 0);
        //Not a transfer/removal/supplier
        query = query.Where(l => l.Id != reallocationLocationId);

        var locations = await query.Take(50)
            .Select(l => new LegacyReplenPutawaySuggestedLocation()
            {
                Id = l.Id,
                Name = l.Name,
                QtyTypes = l.Inventories.Select(i => i.ItemMasterId).Count(),
                Qty = l.Inventories.Select(i => i.Quantity).Sum(),
            })
            .ToArrayAsync()
            .ConfigureAwait(false);

        return locations;
    }

    /// <summary>
    /// Get the users putaway location by user.
    /// </summary>
    public async Task<ErrorOr<LegacyReplenPutawayLocation>> GetPutawayLocationAsync(LegacyGetPutawayLocation data)
    {
        var query = _db.Locations.AsNoTracking().AsQueryable().Where(l => l.LocType == LocationType.HomeLocation);

        switch (data.UserType)
        {
            case SupportedLegacyUserType.Zone:
                query = query.Where(l => l.ZoneId == data.ZoneId);
                break;
            case SupportedLegacyUserType.Aisle:
                query = query.Where(l => l.AreaId == data.WorkAreaId);
                break;
            default:
                break;
        }

        var location = await query
            .Include(l => l.Inventories)
                .ThenInclude(i => i.Item.InventoryMetrics)
            .Where(l => l.Name.ToLower() == data.LocationName.ToLower())
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (location == null)
        {
            return Error.NotFound("General.NotFound", "Unable to find location");
        }

        var locationCategory = LocationPutawayHelper.LocationCategoryFromStorageType(
            location.StorageType,
            data.AllowMixedLot,
            data.StrategyCategory);

        var isCompatible = await LocationPutawayHelper.IsLocationCompatibleAsync(
            _db,
            location,
            data.ItemNumber,
            data.ExceedMaxQty,
            data.AllowMixedLot,
            data.LotId,
            data.LotNumber,
            locationCategory).ConfigureAwait(false);

        if (isCompatible == false)
        {
            return Error.Conflict("General.Conflict",
                $"Can't putaway to {location.Name}");
        }

        // Loose eaches are converted to cases before multiplying by cubic feet. Example: 12 loose,
        // 24 per case, 2 cubic feet gives 1.
        double spaceOccupied = 0;

        if (location.Inventories.Count > 0)
        {
            spaceOccupied = location.Inventories.Select(i => (i.PackagedQty * i.Item.CubicFeet)
                + (i.LooseQty / i.Item.InventoryMetrics.EachesPerCase * i.Item.CubicFeet))
                .Sum();
        }

        var occupancyCategory = RF.Services.Shared.LocationSizeHelper.GetOccupancyCategory(
            location.WidthType,
            location.HeightType);

        return new LegacyReplenPutawayLocation()
        {
            Id = location.Id,
            Name = location.Name,
            SpaceAvailablePercent = (occupancyCategory == (byte)OccupancyCategory.Khlav &&
                LocationPutawayHelper.EligibleForMixedItems(
                    location.StorageType,
                    location.HeightType,
                    location.WidthType,
                    data.StrategyCategory))
                ? 100
                : Convert.ToInt32(spaceOccupied / location.CubicSpace * 100)
        };
    }

    /// <summary>
    /// Return a list of Replenish locations
    /// </summary>
    public async Task<ErrorOr<IEnumerable<LegacyReplenLocation>>> GetReplenLocationsAsync(LegacyGetReplenLocations data)
    {
        var user = await _db.Users
            .Include(u => u.UserArea)
            .Where(u => u.Id == data.UserId)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound("General.NotFound", "Unable to find user.");
        }

        var replenLocationsQuery = _db.Locations
            .AsNoTracking()
            .Include(l => l.Inventories)
                .ThenInclude(i => i.Item)
            .Include(l => l.Inventories)
                .ThenInclude(i => i.Item.Images)
            .Include(l => l.Inventories)
                .ThenInclude(i => i.Item.InventoryMetrics)
            .Include(l => l.Inventories)
                .ThenInclude(i => i.Item.UnitOfMeasure)
            .Where(l => !l.IsDeleted &&
                l.LocType == LocationType.Replen &&
                l.Inventories.Count > 0);

        if (data.RestrictByArea)
        {
            var userAreaIds = user.UserArea
                .Select(u => u.AreaId)
                .ToArray();

            replenLocationsQuery = replenLocationsQuery
                .Where(l => l.AreaId != null &&
                    userAreaIds.Contains((int)l.AreaId));
        }

        var replenLocations = await replenLocationsQuery
            .OrderBy(l => l.Name)
            .Select(l => new LegacyReplenLocation(
                l.Id,
                l.Name,
                l.Inventories.Count,
                l.Inventories.Select(i => i.Quantity).Sum()))
            .ToListAsync()
            .ConfigureAwait(false);

        return replenLocations;
    }

    /// <summary>
    /// Get a list of replenish line items with the location.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<LegacyReplenLocItem>>> GetReplenInventoryAsync(LegacyGetReplenInventory data)
    {
        var location = await _db.Locations
            .AsNoTracking()
            .Include(l => l.Area)
            .FirstOrDefaultAsync(l => l.Id == data.LocationId)
            .ConfigureAwait(false);

        if (location == null)
        {
            return Error.NotFound("General.NotFound",
                "Unable to find location.");
        }

        if (location.Area == null)
        {
            return Error.Conflict("General.Conflict",
                "Location does not have area set.");
        }

        var validAreaIds = await _db.UserAreas
            .AsNoTracking()
            .Where(ua => ua.UserId == data.UserId)
            .Select(ua => ua.AreaId)
            .ToListAsync()
            .ConfigureAwait(false);

        // A user with no areas gets an empty list, so every location is refused.
        if (validAreaIds != null &&
            !validAreaIds.Contains(location.Area.Id))
        {
            return Error.Validation("General.Validation",
                "Invalid location for user.");
        }

        var locItems = await _db.Inventories
            .AsNoTracking()
            .Include(i => i.Item)
                .ThenInclude(i => i.Images)
            .Include(i => i.Item)
                .ThenInclude(i => i.InventoryMetrics)
            .Include(i => i.Item)
                .ThenInclude(i => i.UnitOfMeasure)
            .Where(i => i.LocationId == data.LocationId)
            .Select(i => new LegacyReplenLocItem(
                i.Id,
                i.Item.Id,
                i.Item.Number,
                i.Item.Name,
                i.Item.Images.Count,
                i.PackagedQty,
                i.LooseQty,
                i.Quantity))
            .ToListAsync()
            .ConfigureAwait(false);

        return locItems;
    }

#endif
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
