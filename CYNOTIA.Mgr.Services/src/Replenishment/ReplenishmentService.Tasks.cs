/*
 * Runs the replenishment task queue: it creates or merges tasks, counts and assigns available
 * tasks to devices, proposes new tasks from pick face levels, and moves stock when a task is
 * picked or a put completes. Queries are built from small expression filters (available, priority,
 * has location, in zones, assigned to device) that are combined and translated to SQL by Entity
 * Framework Core. A user's zone list narrows them only when the user group turns zone restriction
 * on and the list is not empty. A task goes from Available with no device, to Assigned with a
 * device, and is deleted once its pick is committed. Stock moves go through the inventory service,
 * and the host trigger callbacks run only after a move succeeds; validation failures are returned
 * as ErrorOr errors.
 */
using System.Linq.Expressions;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment;

/// <summary>
/// Members of IReplenishmentService that none of the shipped pieces held, and the task filters
/// and need rule the pieces call.
/// </summary>
public partial class ReplenishmentService
{
    /// <inheritdoc />
    public async Task<bool> IsAssignedTaskAsync(int userId, int deviceId)
    {
        // A missing user or a user without a group yields false here, where the other members
        // return an error.
        var user = await userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user?.UserGroup is null)
            return false;

        // Starts from every task held by the device in any status, then applies the same zone
        // narrowing that listing and assigning use.
        var tasksQuery = dbContext.ReplenishmentTasks.Where(TasksAreAssignedTo(deviceId));
        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByZone)
        {
            var zoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);
            // An empty zone list means no restriction rather than no tasks; TasksInZones with an
            // empty list would match nothing, so this Any check is what keeps such users
            // unrestricted.
            if (zoneIds.Any())
                tasksQuery = tasksQuery.Where(TasksInZones(zoneIds));
        }

        // Returns true as soon as one matching row exists; the query reaches the database only
        // here.
        return await tasksQuery.AnyAsync().ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<AvailableReplenTaskInfo>> GetInfoForAvailableTasksAsync(int userId)
    {
        // A missing user and a missing group give separate errors.
        var user = await userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return ReplenishmentErrors.UserNotFound;
        if (user.UserGroup is null)
            return ReplenishmentErrors.UserGroupMissing;

        var tasksQuery = dbContext.ReplenishmentTasks.Where(TasksAreAvailable());
        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByZone)
        {
            var zoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);
            if (zoneIds.Any())
                tasksQuery = tasksQuery.Where(TasksInZones(zoneIds));
        }

        // The three counts run as separate queries over the same filtered base, so the priority
        // and location counts are subsets of the total; they are read one after another, not from
        // one snapshot.
        return new AvailableReplenTaskInfo
        {
            TotalAvailableTasks = await tasksQuery.CountAsync().ConfigureAwait(false),
            TotalPriorityTasks = await tasksQuery.Where(TasksArePriority()).CountAsync().ConfigureAwait(false),
            TotalLocationAssignedTasks = await tasksQuery.Where(TasksHaveLocation()).CountAsync().ConfigureAwait(false)
        };
    }

    /// <inheritdoc />
    public async Task<ErrorOr<int>> CreateTaskAsync(ReplenCreateTask data)
    {
        // Checked before the priority default and any lookup, so a blank name fails without
        // touching the database.
        if (string.IsNullOrWhiteSpace(data.UpdatedBy))
            return ReplenishmentErrors.UpdatedByRequired;

        // Zero or negative priority falls back to the task default of 10.
        if (data.Priority < 1)
            data.Priority = 10;

        // Loaded tracked, because the entity is either updated on a merge or attached to the new
        // task through ItemMaster.
        var item = await dbContext.ItemMasters.FirstOrDefaultAsync(i => i.Id == data.ItemId).ConfigureAwait(false);
        if (item is null)
            return ReplenishmentErrors.ItemNotFound;

        // A second request for an item that already has a task merges into that task.
        var existing = await dbContext.ReplenishmentTasks
            .FirstOrDefaultAsync(r => r.ItemMasterId == item.Id)
            .ConfigureAwait(false);
        // On a merge the request count goes up by one and the need fields and audit columns take
        // this request's values; status, device, location and priority keep what the task already
        // had, and the request's location and device are not checked.
        if (existing is not null)
        {
            existing.InventoryNeedCalculationType = data.TaskType;
            existing.ManuallySpecifiedNeedQuantity = data.ManuallySpecifiedNeededQuantity;
            existing.NeededQuantity = data.NeededQuantity;
            existing.RequestCount += 1;
            existing.UpdatedBy = data.UpdatedBy;
            existing.UpdatedDateTime = DateTime.UtcNow;
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
            return existing.Id;
        }

        // Location and device are optional and each is checked only when given; the unknown
        // location exists as a row, so it passes the existence check and needs its own test.
        if (data.LocationId is not null)
        {
            if (!await dbContext.Locations.AnyAsync(l => l.Id == data.LocationId).ConfigureAwait(false))
                return ReplenishmentErrors.LocationNotFound;
            if (data.LocationId == await locationService.GetUnknownLocationIdAsync().ConfigureAwait(false))
                return ReplenishmentErrors.UnknownLocationDisallowed(locationService.GetUnknownLocationName());
        }

        if (data.DeviceId is not null
            && !await dbContext.Devices.AnyAsync(d => d.Id == data.DeviceId).ConfigureAwait(false))
            return ReplenishmentErrors.DeviceNotFound;

        var now = DateTime.UtcNow;
        var task = new ReplenishmentTask
        {
            // A task created with a device is already assigned; without one it waits in the queue.
            Status = data.DeviceId is null ? WorkQueueTaskStatus.Available : WorkQueueTaskStatus.Assigned,
            ItemMasterId = item.Id,
            ItemMaster = item,
            LocationId = data.LocationId,
            DeviceId = data.DeviceId,
            Priority = data.Priority,
            RequestCount = 1,
            Group = data.Group!,
            CreatedDateTime = now,
            UpdatedDateTime = now,
            UpdatedBy = data.UpdatedBy,
            CreatedSource = data.CreatedSource,
            InventoryNeedCalculationType = data.TaskType,
            ManuallySpecifiedNeedQuantity = data.ManuallySpecifiedNeededQuantity,
            NeededQuantity = data.NeededQuantity
        };

        // task.Id is read only after the save, when it holds the stored key.
        dbContext.ReplenishmentTasks.Add(task);
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        return task.Id;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<int>> ChangeAssignedLocationAsync(IEnumerable<int> taskIds, int locationId, string updatedBy)
    {
        // The ids are materialized once so the empty check and the SQL IN list use the same
        // values, even if the caller passed a lazy sequence.
        var ids = taskIds.ToList();
        if (ids.Count == 0)
            return ReplenishmentErrors.TaskIdsRequired;
        if (string.IsNullOrWhiteSpace(updatedBy))
            return ReplenishmentErrors.UpdatedByRequired;
        if (!await dbContext.Locations.AnyAsync(l => l.Id == locationId).ConfigureAwait(false))
            return ReplenishmentErrors.LocationNotFound;
        if (locationId == await locationService.GetUnknownLocationIdAsync().ConfigureAwait(false))
            return ReplenishmentErrors.UnknownLocationDisallowed(locationService.GetUnknownLocationName());

        var now = DateTime.UtcNow;
        // A single UPDATE run in the database, outside the change tracker; the result is the
        // number of rows changed, so ids that match no task simply are not counted. Status is not
        // part of the filter, so assigned tasks get the new location as well.
        return await dbContext.ReplenishmentTasks
            .Where(t => ids.Contains(t.Id))
            .ExecuteUpdateAsync(x => x
                .SetProperty(t => t.LocationId, locationId)
                .SetProperty(t => t.UpdatedBy, updatedBy)
                .SetProperty(t => t.UpdatedDateTime, now))
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<int>> AssignTasksAsync(int userId, int deviceId, IEnumerable<int> taskIds)
    {
        var ids = taskIds.ToList();
        if (ids.Count == 0)
            return ReplenishmentErrors.TaskIdsRequired;

        var user = await userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return ReplenishmentErrors.UserNotFound;
        if (user.UserGroup is null)
            return ReplenishmentErrors.UserGroupMissing;

        // LinqKit's And joins the availability filter and the id list into one expression that EF
        // Core can translate.
        var tasksQuery = dbContext.ReplenishmentTasks.Where(TasksAreAvailable().And(t => ids.Contains(t.Id)));
        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByZone)
        {
            var zoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);
            if (zoneIds.Any())
                tasksQuery = tasksQuery.Where(TasksInZones(zoneIds));
        }

        // Tasks no longer available or outside the user's zones are skipped, so the count can be
        // below the number of ids.
        var now = DateTime.UtcNow;
        // Availability is tested inside the same UPDATE statement, so a task taken by another
        // device after the caller listed it no longer matches and is left alone. UpdatedBy records
        // the user's name, not the device.
        return await tasksQuery
            .ExecuteUpdateAsync(x => x
                .SetProperty(t => t.DeviceId, deviceId)
                .SetProperty(t => t.Status, WorkQueueTaskStatus.Assigned)
                .SetProperty(t => t.UpdatedBy, user.UserName)
                .SetProperty(t => t.UpdatedDateTime, now))
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<int>> QuickAssignPriorityTasksAsync(int userId, int deviceId)
    {
        var user = await userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return ReplenishmentErrors.UserNotFound;
        if (user.UserGroup is null)
            return ReplenishmentErrors.UserGroupMissing;

        // Only tasks that are both available and of priority 5 or below qualify, with the same
        // zone narrowing as AssignTasksAsync.
        var tasksQuery = dbContext.ReplenishmentTasks.Where(TasksAreAvailable().And(TasksArePriority()));
        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByZone)
        {
            var zoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);
            if (zoneIds.Any())
                tasksQuery = tasksQuery.Where(TasksInZones(zoneIds));
        }

        // At most five tasks, most urgent (lowest priority value) first.
        var tasks = await tasksQuery
            .OrderBy(t => t.Priority)
            .ThenBy(t => t.Id)
            .Take(5)
            .ToListAsync()
            .ConfigureAwait(false);

        var now = DateTime.UtcNow;
        // Unlike AssignTasksAsync, the tasks are loaded tracked and changed in memory, so
        // SaveChangesAsync writes them; when none qualifies nothing changes and the result is 0.
        foreach (var task in tasks)
        {
            task.DeviceId = deviceId;
            task.Status = WorkQueueTaskStatus.Assigned;
            task.UpdatedBy = user.UserName;
            task.UpdatedDateTime = now;
        }

        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        return tasks.Count;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<IEnumerable<ProposedReplenTask>>> GenerateTasksForPlannerAsync(GetPlannerTaskOptions data)
    {
        // Only HomeLocation and Zone are handled; every branch below treats any value other than
        // HomeLocation as Zone.
        if (data.NeedCalc == ReplenInventoryNeedCalculationType.Area)
            return ReplenishmentErrors.AreaCalcTypeUnsupported;

        // An empty pick zone list means every zone, and an empty backstock zone list means
        // backstock in any zone.
        var pickZoneIds = data.PickZoneIds.ToList();
        var backstockZoneIds = data.BackstockZoneIds.ToList();

        // Items with a pick face minimum or maximum; Zone needs a replenishment zone, HomeLocation a
        // home location.
        var itemsQuery = dbContext.ItemMasters
            .AsNoTracking()
            .Include(i => i.HomeLocation)
            .Include(i => i.ReplenishmentZone)
            .Where(i => i.IsActive && (i.PickfaceMinQuantity > 0 || i.PickfaceMaxQuantity > 0));
        itemsQuery = data.NeedCalc == ReplenInventoryNeedCalculationType.HomeLocation
            ? itemsQuery.Where(i => i.HomeLocationId != null)
            : itemsQuery.Where(i => i.ReplenishmentZoneId != null);
        if (pickZoneIds.Count > 0)
        {
            // In HomeLocation mode the home location's zone is compared and items whose home
            // location has no zone drop out; in Zone mode the replenishment zone is compared,
            // which the filter above has already made non-null.
            itemsQuery = data.NeedCalc == ReplenInventoryNeedCalculationType.HomeLocation
                ? itemsQuery.Where(i => i.HomeLocation!.ZoneId != null && pickZoneIds.Contains((int)i.HomeLocation.ZoneId))
                : itemsQuery.Where(i => pickZoneIds.Contains((int)i.ReplenishmentZoneId!));
        }

        // With no eligible item the method returns an error rather than an empty list.
        var items = await itemsQuery.ToListAsync().ConfigureAwait(false);
        if (items.Count == 0)
            return ReplenishmentErrors.NoEligibleItems;

        var itemIds = items.Select(i => i.Id).ToList();
        // Open pick ticket quantities keyed by item id; an item with no entry counts as 0 through
        // GetValueOrDefault below.
        var openOrderSums = await pickTicketLineService.GetTotalOpenPickTicketLineQtyForItemsAsync(itemIds, true).ConfigureAwait(false);
        // Ids of items that already have a task in any status; such items still count toward
        // needsFound but get no proposal.
        var scheduledItemIds = await dbContext.ReplenishmentTasks
            .Where(t => itemIds.Contains(t.ItemMasterId))
            .Select(t => t.ItemMasterId)
            .ToListAsync()
            .ConfigureAwait(false);

        // One query loads every stock row with a location and positive quantity for all candidate
        // items, with its lot for the expiration ordering; the loop then splits it per item in
        // memory.
        var stock = await dbContext.Inventories
            .AsNoTracking()
            .Include(i => i.Location)
            .Include(i => i.Lot)
            .Where(i => itemIds.Contains(i.ItemMasterId) && i.Location != null && i.Quantity > 0)
            .ToListAsync()
            .ConfigureAwait(false);

        var proposed = new List<ProposedReplenTask>();
        // Counts items with a need whether scheduled or not, so "all already scheduled" can be
        // told apart from "nothing needed".
        var needsFound = 0;
        foreach (var item in items)
        {
            var itemStock = stock.Where(i => i.ItemMasterId == item.Id).ToList();
            // In HomeLocation mode available stock is whatever sits at the home location, whatever
            // its type; in Zone mode it is stock in pick locations of the item's replenishment
            // zone. Buffered stock counts replenishment locations in every zone and is only
            // reported, not used in the need.
            var available = data.NeedCalc == ReplenInventoryNeedCalculationType.HomeLocation
                ? itemStock.Where(i => i.LocationId == item.HomeLocationId).Sum(i => i.Quantity)
                : itemStock.Where(i => i.Location!.LocType == LocationType.Pick && i.Location.ZoneId == item.ReplenishmentZoneId).Sum(i => i.Quantity);
            var buffered = itemStock.Where(i => i.Location!.LocType == LocationType.Replenish).Sum(i => i.Quantity);
            var openOrders = openOrderSums.GetValueOrDefault(item.Id);

            var need = GetNeed(item.PickfaceMinQuantity, item.PickfaceMaxQuantity, available, openOrders);
            // A need below 1, including the negative result GetNeed can give when stock is above
            // max, means no task.
            if (need < 1)
                continue;
            needsFound++;
            if (scheduledItemIds.Contains(item.Id))
                continue;

            // Backstock is taken from backstock and reserve locations, in the order the depletion
            // strategy asks for.
            var backstock = itemStock.Where(i =>
                (i.Location!.LocType == LocationType.BackStock || i.Location.LocType == LocationType.Reserve)
                && (backstockZoneIds.Count == 0 || (i.Location.ZoneId != null && backstockZoneIds.Contains((int)i.Location.ZoneId))));
            // Ascending order throughout: age takes the oldest rows first, lot expiration the
            // earliest date with undated or lot-less rows last through DateTime.MaxValue, and any
            // other strategy the smallest quantities first.
            backstock = data.DepleteStrategy switch
            {
                ReplenBackstockDepletionStrategy.AgeOfInventory => backstock.OrderBy(i => i.CreateDateTime),
                ReplenBackstockDepletionStrategy.LotExpiration => backstock.OrderBy(i => i.Lot?.ExpirationDate ?? DateTime.MaxValue),
                _ => backstock.OrderBy(i => i.Quantity),
            };
            var sources = backstock.ToList();
            // The first source after ordering is the recommendation; with no backstock it is id 0
            // with an empty name, and the proposal is still made.
            var recommended = sources.FirstOrDefault();

            // The proposal's Id is the item id, since no task exists yet. Priority 1 marks an
            // empty pick face, which TasksArePriority treats as priority once created; other needs
            // get the default 10. Suggested names and ids are de-duplicated, keeping the order of
            // the sorted sources.
            proposed.Add(new ProposedReplenTask
            {
                Id = item.Id,
                ItemNumber = item.ItemNumber,
                ItemDescription = item.ItemDescription ?? string.Empty,
                TaskType = data.NeedCalc,
                HomeLocationId = item.HomeLocationId,
                HomeLocation = item.HomeLocation?.Name ?? string.Empty,
                ReplenZoneId = item.ReplenishmentZoneId,
                ReplenZone = item.ReplenishmentZone?.Name ?? string.Empty,
                MinQuantity = item.PickfaceMinQuantity,
                MaxQuantity = item.PickfaceMaxQuantity,
                OpenOrderQuantity = openOrders,
                AvailableQuantity = available,
                BufferedQuantity = buffered,
                BackstockQuantity = sources.Sum(i => i.Quantity),
                NeededQuantity = need,
                Priority = available <= 0 ? 1 : 10,
                RecommendedLocationId = recommended?.LocationId ?? 0,
                RecommendedLocation = recommended?.Location?.Name ?? string.Empty,
                SuggestedLocations = string.Join(",", sources.Select(i => i.Location!.Name).Distinct()),
                SuggestedLocationIdList = sources.Select(i => i.LocationId!.Value).Distinct().ToList()
            });
        }

        // Reached only when every needed item already had a task; when no item needs anything, an
        // empty list is returned instead.
        if (needsFound > 0 && proposed.Count == 0)
            return ReplenishmentErrors.AllTasksAlreadyScheduled;

        // Empty pick faces come first, then by item number; a ResultSize of 0 or less returns
        // every proposal.
        IEnumerable<ProposedReplenTask> result = proposed.OrderBy(p => p.Priority).ThenBy(p => p.ItemNumber);
        return (data.ResultSize > 0 ? result.Take(data.ResultSize) : result).ToList();
    }

    /// <inheritdoc />
    public async Task<ErrorOr<IEnumerable<ReplenLocationItem>>> GetReplenInventoryAsync(GetReplenInventory data)
    {
        // A null from NormalizeScan becomes an empty name that matches no location, so the result
        // is an empty list rather than an error; the name is compared without the upper-casing
        // InitPickLocationScanAsync applies.
        var locationName = data.LocationName.NormalizeScan() ?? string.Empty;

        // Every inventory row at the location is returned, whatever its quantity, with item
        // number, description and image joined in the SQL projection.
        return await dbContext.Inventories
            .Where(i => i.Location != null && i.Location.Name == locationName)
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
    }

    /// <inheritdoc />
    public async Task<ErrorOr<ReplenPickLocation>> InitPickLocationScanAsync(InitPickLocationScanData data)
    {
        var user = await userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
        if (user is null)
            return ReplenishmentErrors.UserNotFound;
        if (user.UserGroup is null)
            return ReplenishmentErrors.UserGroupMissing;

        // Both sides are upper-cased, so the scan matches a location name regardless of letter
        // case.
        var locationName = (data.LocationName.NormalizeScan() ?? string.Empty).ToUpper();
        var location = await dbContext.Locations
            .AsNoTracking()
            .FirstOrDefaultAsync(l => l.Name.ToUpper() == locationName)
            .ConfigureAwait(false);
        if (location is null)
            return ReplenishmentErrors.LocationNotFound;

        // The unknown location is refused even though it exists, and its name is echoed in the
        // error.
        if (location.Id == await locationService.GetUnknownLocationIdAsync().ConfigureAwait(false))
            return ReplenishmentErrors.UnknownLocationDisallowed(location.Name);

        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByZone)
        {
            var zoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);
            // With restriction on and a non-empty zone list, a location without a zone is refused
            // as well as one in another zone.
            if (zoneIds.Any() && (location.ZoneId is null || !zoneIds.Contains(location.ZoneId.Value)))
                return ReplenishmentErrors.LocationOutsideUserZones(location.Name);
        }

        return new ReplenPickLocation { Id = location.Id, Name = location.Name };
    }

    /// <inheritdoc />
    public async Task<ErrorOr<List<CommitReplenTaskResult>>> CommitTasksAsync(
        CommitReplenTasksData data, Action<InventoryReplenishmentPickComplete> pickCompleteHostTrigger)
    {
        var user = await userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
        if (user is null)
            return ReplenishmentErrors.UserNotFound;
        if (user.UserGroup is null)
            return ReplenishmentErrors.UserGroupMissing;

        // The pick-to location is checked once for all entries and must be a Replenish location,
        // since committed stock is moved there.
        var pickTo = await dbContext.Locations
            .AsNoTracking()
            .Include(l => l.Zone)
            .FirstOrDefaultAsync(l => l.Id == data.PickToLocationId)
            .ConfigureAwait(false);
        if (pickTo is null)
            return ReplenishmentErrors.LocationNotFound;
        if (pickTo.LocType != LocationType.Replenish)
            return ReplenishmentErrors.LocationNotReplenishType;

        // Stays empty when restriction is off, which CommitTaskAsync reads as no restriction; a
        // restricted user with no zones is likewise unrestricted.
        IEnumerable<int> zoneIds = [];
        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByZone)
            zoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);

        var results = new List<CommitReplenTaskResult>();
        // Entries run one after another on the shared DbContext; a failing entry records its error
        // and the loop goes on, and entries already committed are not undone. The overall result
        // is a success holding per-entry outcomes even if every entry failed.
        foreach (var entry in data.Tasks)
        {
            results.Add(new CommitReplenTaskResult
            {
                EntryId = entry.EntryId,
                Outcome = await CommitTaskAsync(entry, data, user, pickTo, zoneIds, pickCompleteHostTrigger).ConfigureAwait(false)
            });
        }

        return results;
    }

    /// <summary>
    /// Moves one task's picked quantity into the pick-to location and closes the task by deleting
    /// it; each failure stays with its own entry.
    /// </summary>
    private async Task<ErrorOr<int>> CommitTaskAsync(
        CommitReplenTaskEntity entry,
        CommitReplenTasksData data,
        User user,
        Location pickTo,
        IEnumerable<int> zoneIds,
        Action<InventoryReplenishmentPickComplete> pickCompleteHostTrigger)
    {
        // Read untracked: assignment runs as a set-based update, so a tracked copy could be stale.
        var task = await dbContext.ReplenishmentTasks
            .AsNoTracking()
            .Include(t => t.ItemMaster)
            .FirstOrDefaultAsync(t => t.Id == entry.Id)
            .ConfigureAwait(false);
        // A missing task means it was already committed or removed.
        if (task is null)
            return ReplenishmentErrors.TaskNoLongerAvailable(entry.Id);
        // A task moved to another device, or released to no device, no longer matches the
        // committing device.
        if (task.DeviceId != data.DeviceId)
            return ReplenishmentErrors.TaskReassigned(entry.Id);
        // Picking from the pick-to location would move stock onto itself.
        if (entry.LocationId == pickTo.Id)
            return ReplenishmentErrors.CannotReplenLocationToItself;
        if (task.ItemMaster.RequireLotNumber && string.IsNullOrWhiteSpace(entry.LotNumber))
            return ReplenishmentErrors.LotNumberRequired;

        var source = await dbContext.Locations
            .AsNoTracking()
            .Include(l => l.Zone)
            .FirstOrDefaultAsync(l => l.Id == entry.LocationId)
            .ConfigureAwait(false);
        if (source is null)
            return ReplenishmentErrors.LocationNotFound;
        // Restriction applies to the source location the stock is picked from, not to the pick-to
        // location.
        if (zoneIds.Any() && (source.ZoneId is null || !zoneIds.Contains(source.ZoneId.Value)))
            return ReplenishmentErrors.PickRestrictedZone;

        // Blank lot number and expiration are passed as null, so the inventory service sees no lot
        // rather than an empty one.
        var moved = await inventoryService.MoveInventoryAsync(new MoveInventory
        {
            ItemId = entry.ItemId,
            SrcLocId = entry.LocationId,
            DstLocId = pickTo.Id,
            Quantity = entry.CommitQuantity,
            NewlyTrackedLot = entry.NewlyTrackedLot,
            LotNumber = string.IsNullOrWhiteSpace(entry.LotNumber) ? null : entry.LotNumber,
            LotExpirationDateTime = string.IsNullOrWhiteSpace(entry.LotExpirationDateTime) ? null : entry.LotExpirationDateTime,
            UserId = user.Id,
            UpdatedBy = user.UserName
        }).ConfigureAwait(false);
        // A failed move returns its errors and leaves the task in place, so the entry can be
        // committed again.
        if (moved.IsError)
            return moved.Errors;

        // Deleted only after the move succeeded, by a DELETE run straight in the database rather
        // than through SaveChanges.
        await dbContext.ReplenishmentTasks.Where(t => t.Id == task.Id).ExecuteDeleteAsync().ConfigureAwait(false);

        // The trigger fires last, after the move and the delete, and reports the source location
        // and zone by their Uid values.
        pickCompleteHostTrigger(new InventoryReplenishmentPickComplete
        {
            ItemId = task.ItemMaster.Uid,
            ItemNumber = task.ItemMaster.ItemNumber,
            Quantity = entry.CommitQuantity,
            LotNumber = string.IsNullOrWhiteSpace(entry.LotNumber) ? null : entry.LotNumber,
            LocationName = source.Name,
            LocationId = source.Uid,
            ZoneName = source.Zone?.Name,
            ZoneId = source.Zone?.Uid,
            FacilityId = source.FacilityId
        });

        return task.Id;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<bool>> LotVerifyScanAsync(string lotNumber)
    {
        // A null or blank scan after normalization is an error; otherwise the result tells whether
        // a lot with exactly that number exists, for any item.
        var normalized = lotNumber.NormalizeScan();
        if (string.IsNullOrWhiteSpace(normalized))
            return ReplenishmentErrors.LotNumberRequired;

        return await dbContext.Lots.AnyAsync(l => l.LotNumber == normalized).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> CompletePutAsync(
        CompletePutData data, Action<InventoryReplenishmentPutComplete> putCompleteHostTrigger)
    {
        var user = await userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
        if (user is null)
            return ReplenishmentErrors.UserNotFound;
        if (user.UserGroup is null)
            return ReplenishmentErrors.UserGroupMissing;

        // Checked before any database read.
        if (data.FromLocationId == data.ToLocationId)
            return ReplenishmentErrors.CannotReplenLocationToItself;

        var to = await dbContext.Locations
            .AsNoTracking()
            .Include(l => l.Zone)
            .FirstOrDefaultAsync(l => l.Id == data.ToLocationId)
            .ConfigureAwait(false);
        // One error covers a missing destination and a missing source; only the destination is
        // loaded, since its zone and name feed the checks and the trigger.
        if (to is null || !await dbContext.Locations.AnyAsync(l => l.Id == data.FromLocationId).ConfigureAwait(false))
            return ReplenishmentErrors.LocationNotFound;
        if (to.Id == await locationService.GetUnknownLocationIdAsync().ConfigureAwait(false))
            return ReplenishmentErrors.UnknownLocationDisallowed(to.Name);

        var item = await dbContext.ItemMasters.AsNoTracking().FirstOrDefaultAsync(i => i.Id == data.ItemId).ConfigureAwait(false);
        if (item is null)
            return ReplenishmentErrors.ItemNotFound;
        if (item.RequireLotNumber && string.IsNullOrWhiteSpace(data.LotNumber))
            return ReplenishmentErrors.LotNumberRequired;

        // Puts use the put settings and check the destination zone, where picks check the source
        // zone under the pick settings.
        if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByZone)
        {
            var zoneIds = await userService.GetUserZoneIdsAsync(user.Id).ConfigureAwait(false);
            if (zoneIds.Any() && (to.ZoneId is null || !zoneIds.Contains(to.ZoneId.Value)))
                return ReplenishmentErrors.PutRestrictedZone;
        }

        // The move is the only write here; if it fails nothing has changed and no trigger fires.
        var moved = await inventoryService.MoveInventoryAsync(new MoveInventory
        {
            ItemId = data.ItemId,
            SrcLocId = data.FromLocationId,
            DstLocId = data.ToLocationId,
            Quantity = data.Quantity,
            NewlyTrackedLot = data.NewlyTrackedLot,
            LotNumber = data.LotNumber,
            LotExpirationDateTime = data.LotExpirationDateTime,
            UserId = user.Id,
            UpdatedBy = user.UserName
        }).ConfigureAwait(false);
        if (moved.IsError)
            return moved.Errors;

        // Reports the destination location and zone by their Uid values.
        putCompleteHostTrigger(new InventoryReplenishmentPutComplete
        {
            ItemId = item.Uid,
            ItemNumber = item.ItemNumber,
            Quantity = data.Quantity,
            LotNumber = data.LotNumber,
            LocationName = to.Name,
            LocationId = to.Uid,
            ZoneName = to.Zone?.Name,
            ZoneId = to.Zone?.Uid,
            FacilityId = to.FacilityId
        });

        return Result.Success;
    }

    /// <summary>
    /// Lots of the item held at the location.
    /// </summary>
    private async Task<IEnumerable<ReplenInventoryLot>> GetExistingLots(int itemId, int locationId)
    {
        // Only rows with a lot are returned, so Id never takes the 0 fallback; stock at the
        // location not tracked by lot is left out. Dates come out as month/day/year, and a missing
        // expiration becomes an empty string.
        return await dbContext.Inventories
            .Where(i => i.ItemMasterId == itemId && i.LocationId == locationId && i.LotId != null)
            .Select(i => new ReplenInventoryLot
            {
                Id = i.LotId ?? 0,
                ItemQuantity = i.Quantity,
                LotNumber = i.Lot!.LotNumber,
                LotExpirationDateTime = i.Lot.ExpirationDate == null ? string.Empty : i.Lot.ExpirationDate.Value.ToString("MM/dd/yyyy"),
                LotCreatedDateTime = i.Lot.CreatedDateTime.ToString("MM/dd/yyyy")
            })
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Need for a pick face: below a positive min, or short of open orders, refill to max (when max
    /// is above 1), else to min plus open orders, else to open orders. Otherwise 0.
    /// </summary>
    private static int GetNeed(int pickfaceMinQuantity, int pickfaceMaxQuantity, int sumAvailableInventoryQuantity, int sumAvailablePickOrderQuantity)
    {
        // Example of the first branch: min 10, max 50, 4 available and no open orders gives 50 - 4
        // = 46; with 20 available, min 10 and 5 ordered, neither test holds and the need is 0.
        if ((pickfaceMinQuantity > 0 && sumAvailableInventoryQuantity < pickfaceMinQuantity)
            || sumAvailableInventoryQuantity < sumAvailablePickOrderQuantity)
        {
            // Max is used whenever it is above 1, even below open orders: max 10, 12 available and
            // 15 ordered gives 10 - 12 = -2, which callers treat as no need.
            if (pickfaceMaxQuantity > 1)
                return pickfaceMaxQuantity - sumAvailableInventoryQuantity;
            // With max 0 or 1: min 5, 2 available and 3 ordered gives 5 + 3 - 2 = 6.
            if (pickfaceMinQuantity > 0)
                return pickfaceMinQuantity + sumAvailablePickOrderQuantity - sumAvailableInventoryQuantity;
            // With no usable max or min: 2 available and 7 ordered gives 7 - 2 = 5.
            return sumAvailablePickOrderQuantity - sumAvailableInventoryQuantity;
        }

        return 0;
    }

    /// <summary>
    /// Queued tasks not held by any device.
    /// </summary>
    private static Expression<Func<ReplenishmentTask, bool>> TasksAreAvailable()
    {
        // Both conditions are required, so an Available task that still has a device is not
        // offered.
        return t => t.Status == WorkQueueTaskStatus.Available && t.DeviceId == null;
    }

    /// <summary>
    /// Priority 5 or below counts as a priority task.
    /// </summary>
    private static Expression<Func<ReplenishmentTask, bool>> TasksArePriority()
    {
        // Lower numbers are more urgent: the default 10 is not a priority task, while the
        // planner's 1 for an empty pick face is.
        return t => t.Priority <= 5;
    }

    /// <summary>
    /// Tasks with an assigned source location; feeds the location-assigned count in
    /// GetInfoForAvailableTasksAsync.
    /// </summary>
    private static Expression<Func<ReplenishmentTask, bool>> TasksHaveLocation()
    {
        return t => t.LocationId != null;
    }

    /// <summary>
    /// Tasks whose location lies in one of the zones; tasks without a location or zone never match.
    /// </summary>
    private static Expression<Func<ReplenishmentTask, bool>> TasksInZones(IEnumerable<int> zoneIds)
    {
        // Copied to a list once so EF Core can translate Contains into an IN list.
        var ids = zoneIds.ToList();
        // The null checks come first so the nullable zone id is cast only for rows that have one.
        return t => t.Location != null && t.Location.ZoneId != null && ids.Contains((int)t.Location.ZoneId);
    }

    /// <summary>
    /// Tasks held by the device, whatever their status.
    /// </summary>
    private static Expression<Func<ReplenishmentTask, bool>> TasksAreAssignedTo(int deviceId)
    {
        return t => t.DeviceId == deviceId;
    }
}
