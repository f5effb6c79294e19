using System.Linq.Expressions;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Members of ILegacyReplenishmentService whose only written copies (LegacyReplenishmentService.2.cs,
/// .14.cs) are left out of the build, the shared task filters they held, and the interface names
/// joined to the pieces that implement them under another name.
/// </summary>
public partial class LegacyReplenishmentService
{
    public Task<ErrorOr<IEnumerable<LegacyAvailableReplenTask>>> GetAvailableTasksAsync(int userId) => GetAvailableTaskByTypeAsync(userId, string.Empty);
    public Task<ErrorOr<IEnumerable<LegacyReplenLocOverrideInventory>>> GetLocOverrideInventoryAsync(LegacyGetLocOverrideInventoryData data) => GetLocOverrideInventory(data);
    public Task<ErrorOr<IEnumerable<LegacyReplenPutawayTask>>> GetPutawayTasksAsync(LegacyGetPutawayTasks data) => GetReplenishmentItems(data);
    public Task<ErrorOr<IEnumerable<ReplenLocationItem>>> GetReplenInventoryAsync(LegacyGetReplenInventory data) => GetReplenLocationItems(data);
    public Task<ErrorOr<IEnumerable<ReplenLocation>>> GetReplenLocationsAsync(LegacyGetReplenLocations data) => GetReplenLocations(data);
    public Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetEmptyPutawayLocationsAsync(LegacyGetEmptyPutawayLocations data) => GetSuggestedEmptyPutawayLocationsAsync(data);
    public Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetAllSuggestedPutawayLocationsAsync(LegacyGetSuggestedPutawayLocations data) => GetSuggestedFromLocationsForItemId(data);
    private Task<ReplenAggregateNeedData> GetAggregateNeedDataAsync(GetAggregateNeedData data, List<ReplenishmentTask> tasks) => GetAggregateNeedAmounts(tasks, data);

    /// <summary>
    /// Assigns the given available tasks to the device; the count can be below the number of ids
    /// when some are no longer available or outside the user's areas.
    /// </summary>
    public async Task<ErrorOr<int>> AssignTasksAsync(int userId, int deviceId, IEnumerable<int> taskIds)
    {
        var ids = taskIds.ToList();
        if (ids.Count == 0)
            return Error.Validation("General.Validation", "At least one task must be provided.");

        var available = await AvailableTasksForUserAsync(userId).ConfigureAwait(false);
        if (available.IsError)
            return available.Errors;

        var (user, tasks) = available.Value;
        var now = DateTime.UtcNow;
        return await tasks
            .Where(t => ids.Contains(t.Id))
            .ExecuteUpdateAsync(x => x
                .SetProperty(t => t.DeviceId, deviceId)
                .SetProperty(t => t.Status, WorkQueueTaskStatus.Assigned)
                .SetProperty(t => t.UpdatedBy, user.UserName)
                .SetProperty(t => t.UpdatedDateTime, now))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Assigns up to five available priority tasks, most urgent first; returns how many.
    /// </summary>
    public async Task<ErrorOr<int>> QuickAssignPriorityTasksAsync(int userId, int deviceId)
    {
        var tasksQuery = await AvailableTasksForUserAsync(userId).ConfigureAwait(false);
        if (tasksQuery.IsError)
            return tasksQuery.Errors;

        var ids = await tasksQuery.Value.Tasks.Where(TasksArePriority())
            .OrderBy(t => t.Priority).ThenBy(t => t.Id)
            .Select(t => t.Id).Take(5)
            .ToListAsync().ConfigureAwait(false);
        return ids.Count == 0 ? 0 : await AssignTasksAsync(userId, deviceId, ids).ConfigureAwait(false);
    }

    /// <summary>
    /// Assigns the available task whose location is nearest, by pick sequence, to the named
    /// location; returns the task id.
    /// </summary>
    public async Task<ErrorOr<int>> QuickAssignNearbyTasksAsync(int userId, int deviceId, string locationName)
    {
        var origin = await _db.Locations.AsNoTracking()
            .FirstOrDefaultAsync(l => l.Name.ToUpper() == locationName.ToUpper()).ConfigureAwait(false);
        if (origin is null)
            return Error.NotFound("General.NotFound", "Could not find location provided.");

        var tasksQuery = await AvailableTasksForUserAsync(userId).ConfigureAwait(false);
        if (tasksQuery.IsError)
            return tasksQuery.Errors;

        var task = await tasksQuery.Value.Tasks.Where(TasksHaveLocation())
            .OrderBy(t => Math.Abs(t.Location!.PickSequence - origin.PickSequence))
            .ThenBy(t => t.Priority).ThenBy(t => t.Id)
            .FirstOrDefaultAsync().ConfigureAwait(false);
        if (task is null)
            return Error.NotFound("General.NotFound", "Could not find any tasks.");

        var assigned = await AssignTasksAsync(userId, deviceId, [task.Id]).ConfigureAwait(false);
        return assigned.IsError ? assigned.Errors : task.Id;
    }

    /// <summary>
    /// Looks up a scanned putaway location by name, within the user's areas when replen put is
    /// restricted by area, with the lots already stored there.
    /// </summary>
    public async Task<ErrorOr<ReplenPutawayLocation>> GetPutawayLocationAsync(LegacyGetPutawayLocation data)
    {
        var user = await _userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "Could not find user.");
        if (user.UserGroup is null)
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");

        var query = _db.Locations.AsNoTracking()
            .Include(l => l.Inventories).ThenInclude(i => i.Lot)
            .Where(l => l.Name.ToUpper() == data.LocationName.ToUpper());
        if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByArea)
        {
            var areaIds = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);
            if (!areaIds.Any())
                return Error.Conflict("General.Conflict", "Replen put is restricted by area and the user does not belong to any areas.");
            query = query.Where(l => l.AreaId != null && areaIds.Contains((int)l.AreaId));
        }

        var location = await query.FirstOrDefaultAsync().ConfigureAwait(false);
        if (location is null)
            return Error.NotFound("General.NotFound", "Location not found");

        var itemStock = location.Inventories.Where(i => i.ItemMasterId == data.ItemId).ToList();
        return new ReplenPutawayLocation
        {
            Id = location.Id,
            Name = location.Name,
            HasQuantityNotTrackedByLot = itemStock.Any(i => i.LotId == null && i.Quantity > 0),
            ExistingLots = itemStock.Where(i => i.Lot != null).Select(i => new ReplenInventoryLot
            {
                Id = i.Lot!.Id,
                ItemQuantity = i.Quantity,
                LotNumber = i.Lot.LotNumber,
                LotExpirationDateTime = $"{i.Lot.ExpirationDate: MM/dd/yyyy}",
                LotCreatedDateTime = i.Lot.CreatedDateTime.ToString("MM/dd/yyyy")
            }).ToList()
        };
    }

    /// <summary>
    /// Finds a replenishment (pick) location by name, within the user's areas when asked to.
    /// </summary>
    public async Task<ErrorOr<LegacyReplenPickLocation>> InitPickLocScanAsync(LegacyInitPickLocScanData data)
    {
        var query = _db.Locations.AsNoTracking().Where(l => l.Name.ToUpper() == data.LocName.ToUpper());
        if (data.RestrictByArea)
        {
            var areaIds = await _userService.GetUserAreaIdsAsync(data.UserId).ConfigureAwait(false);
            if (!areaIds.Any())
                return Error.Conflict("General.Conflict", "No Areas assigned to User");
            query = query.Where(l => l.AreaId != null && areaIds.Contains((int)l.AreaId));
        }

        var location = await query.FirstOrDefaultAsync().ConfigureAwait(false);
        if (location is null)
            return Error.NotFound("General.NotFound", "Location not found");
        if (location.LocType != LocationType.Replenish)
            return Error.Conflict("General.Conflict", "Location is not a replenishment location");

        return new LegacyReplenPickLocation { Id = location.Id, Name = location.Name };
    }

    /// <summary>
    /// Proposes a task for every active item with a min or max whose need is above zero and that
    /// has no task yet; nothing is created.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<LegacyProposedReplenTask>>> GenerateTasksForPlannerAsync(LegacyGetPlannerTaskOptions data)
    {
        var pickAreaIds = data.PickAreaIds.ToList();
        var pickZoneIds = data.PickZoneIds.ToList();
        var backstockAreaIds = data.BackstockAreaIds.ToList();
        var backstockZoneIds = data.BackstockZoneIds.ToList();
        var byArea = data.NeedCalc == ReplenInventoryNeedCalculationType.Area;

        var items = await _db.ItemMasters.AsNoTracking()
            .Include(i => i.HomeLocation)
            .Include(i => i.ReplenishmentZone)
            .Where(i => i.IsActive && (byArea
                ? i.AreaMinQuantity > 0 || i.AreaMaxQuantity > 0
                : i.PickfaceMinQuantity > 0 || i.PickfaceMaxQuantity > 0))
            .Where(i => !_db.ReplenishmentTasks.Any(t => t.ItemMasterId == i.Id))
            .Where(i => (pickAreaIds.Count == 0 && pickZoneIds.Count == 0) || (i.HomeLocation != null
                && ((i.HomeLocation.AreaId != null && pickAreaIds.Contains((int)i.HomeLocation.AreaId))
                    || (i.HomeLocation.ZoneId != null && pickZoneIds.Contains((int)i.HomeLocation.ZoneId)))))
            .ToListAsync().ConfigureAwait(false);
        if (items.Count == 0)
            return Array.Empty<LegacyProposedReplenTask>();

        var tasks = items.Select(i => new ReplenishmentTask { ItemMasterId = i.Id, ItemMaster = i, InventoryNeedCalculationType = data.NeedCalc }).ToList();
        var needData = await GetAggregateNeedAmounts(tasks, new GetAggregateNeedData(pickAreaIds.Count > 0, pickAreaIds)).ConfigureAwait(false);

        var itemIds = items.Select(i => i.Id).ToList();
        var backstock = await _db.Inventories.AsNoTracking()
            .Include(i => i.Location).Include(i => i.Lot)
            .Where(i => itemIds.Contains(i.ItemMasterId) && i.Quantity > 0 && i.Location != null
                && (i.Location.LocType == LocationType.BackStock || i.Location.LocType == LocationType.Reserve)
                && (backstockAreaIds.Count == 0 || (i.Location.AreaId != null && backstockAreaIds.Contains((int)i.Location.AreaId)))
                && (backstockZoneIds.Count == 0 || (i.Location.ZoneId != null && backstockZoneIds.Contains((int)i.Location.ZoneId))))
            .ToListAsync().ConfigureAwait(false);

        var proposed = new List<LegacyProposedReplenTask>();
        foreach (var item in items)
        {
            var min = byArea ? item.AreaMinQuantity : item.PickfaceMinQuantity;
            var max = byArea ? item.AreaMaxQuantity : item.PickfaceMaxQuantity;
            var openOrders = needData.OpenOrderSums.GetValueOrDefault(item.Id);
            var stock = needData.AvailableInventorySums.GetValueOrDefault(item.Id);
            var need = GetNeed(min, max, stock?.AvailableQuantity ?? 0, openOrders);
            if (need < 1)
                continue;

            var sources = backstock.Where(i => i.ItemMasterId == item.Id);
            sources = data.DepleteStrategy switch
            {
                ReplenBackstockDepletionStrategy.AgeOfInventory => sources.OrderBy(i => i.CreateDateTime),
                ReplenBackstockDepletionStrategy.LotExpiration => sources.OrderBy(i => i.Lot?.ExpirationDate ?? DateTime.MaxValue),
                _ => sources.OrderBy(i => i.Quantity),
            };
            var sourceList = sources.ToList();
            proposed.Add(new LegacyProposedReplenTask
            {
                Id = item.Id,
                ItemNumber = item.ItemNumber,
                ItemDescription = item.ItemDescription ?? string.Empty,
                TaskType = data.NeedCalc,
                HomeLocationId = item.HomeLocationId,
                HomeLocation = item.HomeLocation?.Name ?? string.Empty,
                ReplenZoneId = item.ReplenishmentZoneId,
                ReplenZone = item.ReplenishmentZone?.Name ?? string.Empty,
                MinQty = min,
                MaxQty = max,
                OpenOrderQty = openOrders,
                AvailableQty = stock?.AvailableQuantity ?? 0,
                BufferedQty = stock?.BufferedQuantity ?? 0,
                BackstockQty = sourceList.Sum(i => i.Quantity),
                NeededQty = need,
                Priority = (stock?.AvailableQuantity ?? 0) <= 0 ? 1 : 10,
                RecommendedLocationId = sourceList.FirstOrDefault()?.LocationId ?? 0,
                RecommendedLocation = sourceList.FirstOrDefault()?.Location?.Name ?? string.Empty,
                SuggestedLocations = string.Join(",", sourceList.Select(i => i.Location!.Name).Distinct()),
                SuggestedLocationIdList = sourceList.Select(i => i.LocationId!.Value).Distinct().ToList()
            });
        }

        IEnumerable<LegacyProposedReplenTask> result = proposed.OrderBy(p => p.Priority).ThenBy(p => p.ItemNumber);
        return (data.ResultSize > 0 ? result.Take(data.ResultSize) : result).ToList();
    }

    /// <summary>
    /// Available tasks the user may take: the user must exist and be in a user group, and with
    /// replen pick restricted by area only tasks in the user's areas count.
    /// </summary>
    private async Task<ErrorOr<(User User, IQueryable<ReplenishmentTask> Tasks)>> AvailableTasksForUserAsync(int userId)
    {
        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "Could not find user.");
        if (user.UserGroup is null)
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");

        var query = _db.ReplenishmentTasks.Where(TasksAreAvailable());
        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByArea)
        {
            var areaIds = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);
            if (!areaIds.Any())
                return Error.Conflict("General.Conflict", "Replen pick is restricted by area and the user does not belong to any areas.");
            query = query.Where(TasksInAreas(areaIds));
        }

        return (user, query);
    }

    /// <summary>
    /// Need below a positive min or below open orders: up to max when max is above 1, else min plus
    /// open orders, else open orders, less what is available.
    /// </summary>
    private static int GetNeed(int minQty, int maxQty, int availableInventoryQty, int openOrderQty)
    {
        if (!((minQty > 0 && availableInventoryQty < minQty) || availableInventoryQty < openOrderQty))
            return 0;
        if (maxQty > 1)
            return maxQty - availableInventoryQty;
        return (minQty > 0 ? minQty + openOrderQty : openOrderQty) - availableInventoryQty;
    }

    private async Task<IEnumerable<LegacyReplenServiceLot>> GetExstingLots(int itemId, int locationId)
    {
        return await _db.Inventories
            .Where(i => i.ItemMasterId == itemId && i.LocationId == locationId && i.LotId != null)
            .Select(i => new LegacyReplenServiceLot
            {
                Id = i.LotId ?? 0,
                ItemQty = i.Quantity,
                LotNumber = i.Lot!.LotNumber,
                LotExpirationDateTime = $"{i.Lot.ExpirationDate: MM/dd/yyyy}",
                LotCreatedDateTime = i.Lot.CreatedDateTime.ToString("MM/dd/yyyy")
            })
            .ToListAsync()
            .ConfigureAwait(false);
    }

    private static Expression<Func<ReplenishmentTask, bool>> TasksAreAvailable()
        => t => t.Status != WorkQueueTaskStatus.Hold && t.Status != WorkQueueTaskStatus.Assigned
            && t.Status != WorkQueueTaskStatus.InProcess && t.DeviceId == null;

    private static Expression<Func<ReplenishmentTask, bool>> TasksArePriority() => t => t.Priority <= 5;

    private static Expression<Func<ReplenishmentTask, bool>> TasksHaveLocation() => t => t.LocationId != null;

    private static Expression<Func<ReplenishmentTask, bool>> TasksInAreas(IEnumerable<int> areaIds)
        => t => t.Location != null && t.Location.AreaId != null && areaIds.Contains((int)t.Location.AreaId);

    private static Expression<Func<ReplenishmentTask, bool>> TasksAreAssignedTo(int deviceId)
        => t => t.Status != WorkQueueTaskStatus.InProcess && t.DeviceId == deviceId;
}
