/*
 * Reads counts, tasks and lots for the cycle count screens, hands available tasks to devices, and
 * applies, recounts or cancels counts by id or by location. Available-task totals and every
 * assignment start from AvailableTasksForUserAsync, which checks the user and applies the zone
 * restriction. AssignAsync then marks the chosen tasks Assigned to the device. Location variants
 * look up the count ids at the location and pass them to the id-based method. CountByPickerAsync
 * and BulkCreateTasksAsync both create tasks, and neither adds one at a location that already has
 * a task.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.CycleCounts.Enums;
using CYNOTIA.Mgr.Services.CycleCounts.Models;

namespace CYNOTIA.Mgr.Services.CycleCounts;

/// <summary>
/// The ICycleCountService members that no shipped piece holds.
/// </summary>
public partial class CycleCountService : ICycleCountService
{
    /// <summary>Quick assignment hands out at most this many tasks, as the nearby assignment does.</summary>
    private const int QuickAssignTaskCount = 5;

    /// <summary>New tasks start at priority 10 (WorkQueueTask); a lower number is a priority task.</summary>
    private const int DefaultTaskPriority = 10;

    public async Task<IEnumerable<CycleCountPerformed>> GetAllFirstCountsAsync()
    {
        // First counts are those with no parent; recounts hang under them by ParentCountId.
        return await CountsWithLinks().Where(c => c.ParentCountId == null).ToListAsync().ConfigureAwait(false);
    }

    public async Task<IEnumerable<CycleCountPerformed>> GetFirstCountAndChildCountsAsync(int id)
    {
        // Returns the count with the given id and its direct recounts. Passing a recount's id
        // returns that recount plus any count naming it as parent.
        return await CountsWithLinks().Where(c => c.Id == id || c.ParentCountId == id).ToListAsync().ConfigureAwait(false);
    }

    /// <summary>The lots of the item on hand at the location, one row per inventory record.</summary>
    public async Task<IEnumerable<CycleCountLot>> GetExistingCycleCountLotsAsync(int locationId, int itemId)
    {
        // Only inventory rows that have a lot are read, and only the needed columns are projected.
        // Two inventory rows for the same lot give two entries.
        var rows = await _db.Inventories.AsNoTracking()
            .Where(i => i.LocationId == locationId && i.ItemMasterId == itemId && i.Lot != null)
            .Select(i => new { i.Lot!.Id, i.Quantity, i.Lot.LotNumber, i.Lot.CreatedDateTime, i.Lot.ExpirationDate })
            .ToListAsync().ConfigureAwait(false);

        // Dates use the round-trip "o" format, and a lot without an expiration date gets an empty
        // string.
        return rows.Select(r => new CycleCountLot
        {
            Id = r.Id,
            LotQty = r.Quantity,
            LotNumber = r.LotNumber,
            LotCreatedDateTime = r.CreatedDateTime.ToString("o"),
            LotExpirationDateTime = r.ExpirationDate?.ToString("o") ?? string.Empty,
        }).ToList();
    }

    public async Task<IEnumerable<CycleCountTask>> GetAllTasksAsync()
    {
        // Returns every task, whatever its status or device, untracked.
        return await _db.CycleCountTasks.AsNoTracking()
            .Include(t => t.Location)
            .Include(t => t.ItemMaster)
            .Include(t => t.ParentCount)
            .ToListAsync().ConfigureAwait(false);
    }

    public async Task<ErrorOr<AvailableCycleCountTaskInfo>> GetInfoForAvailableTasksAsync(int userId)
    {
        var query = await AvailableTasksForUserAsync(userId).ConfigureAwait(false);
        if (query.IsError)
            return query.Errors;

        // Only the priority and a recount flag are fetched, and the totals are counted in memory.
        // For example, tasks with priorities 5, 10 and 3, one of them a recount, give 3 available,
        // 2 priority and 1 recount.
        var tasks = await query.Value.Select(t => new { t.Priority, IsRecount = t.ParentCountId != null })
            .ToListAsync().ConfigureAwait(false);

        return new AvailableCycleCountTaskInfo
        {
            TotalAvailableTasks = tasks.Count,
            TotalPriorityTasks = tasks.Count(t => t.Priority < DefaultTaskPriority),
            TotalRecountTasks = tasks.Count(t => t.IsRecount),
        };
    }

    public async Task<ErrorOr<int>> AssignTasksAsync(int userId, int deviceId, IEnumerable<int> taskIds)
    {
        // A user that is not found, or has no group, stops here with NotFound.
        var query = await AvailableTasksForUserAsync(userId).ConfigureAwait(false);
        if (query.IsError)
            return query.Errors;

        var ids = taskIds.ToList();
        // Ids that are not available to the user, or lie outside the user's zones, are skipped
        // without error. The returned number counts only the tasks actually assigned.
        return await AssignAsync(query.Value.Where(t => ids.Contains(t.Id)), deviceId).ConfigureAwait(false);
    }

    public async Task<ErrorOr<int>> QuickAssignPriorityTasksAsync(int userId, int deviceId)
    {
        var query = await AvailableTasksForUserAsync(userId).ConfigureAwait(false);
        if (query.IsError)
            return query.Errors;

        // Priority tasks are those below DefaultTaskPriority. The lowest number goes first, ties
        // go to the lower id, and at most QuickAssignTaskCount tasks are taken.
        return await AssignAsync(query.Value.Where(t => t.Priority < DefaultTaskPriority)
            .OrderBy(t => t.Priority).ThenBy(t => t.Id).Take(QuickAssignTaskCount), deviceId).ConfigureAwait(false);
    }

    public async Task<ErrorOr<int>> QuickAssignRecountTasksAsync(int userId, int deviceId)
    {
        var query = await AvailableTasksForUserAsync(userId).ConfigureAwait(false);
        if (query.IsError)
            return query.Errors;

        // Recount tasks are those under a parent count, taken in the same order and up to the same
        // limit as priority tasks.
        return await AssignAsync(query.Value.Where(t => t.ParentCountId != null)
            .OrderBy(t => t.Priority).ThenBy(t => t.Id).Take(QuickAssignTaskCount), deviceId).ConfigureAwait(false);
    }

    /// <summary>
    /// Applies every count at the location, as <see cref="ApplyCountsAsync"/> does for ids.
    /// </summary>
    public async Task<ErrorOr<CycleCountApplyResult>> ApplyLocationCountsAsync(int locationId, string updatedBy,
        Action<CycleCountComplete> legacyHostTrigger, Action<InventoryCycleCountComplete> newHostTrigger)
    {
        // A blank name is reported as an unknown user.
        if (string.IsNullOrWhiteSpace(updatedBy))
            return Error.NotFound("General.NotFound", "Could not find user.");

        // The unknown location is refused before any count is read.
        var unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
        if (locationId == unknownLocationId)
            return Error.Validation("General.Validation", $"Can't perform inventory operations on the {_locationService.GetUnknownLocationName()} location. No counts applied.");

        var ids = await _db.CycleCountsPerformed.AsNoTracking().Where(c => c.LocationId == locationId)
            .Select(c => c.Id).ToListAsync().ConfigureAwait(false);
        // A location with no counts ends in NotFound rather than an apply over an empty list.
        if (ids.Count == 0)
            return Error.NotFound("General.NotFound", "No counts found.");

        return await ApplyCountsAsync(ids, updatedBy, legacyHostTrigger, newHostTrigger).ConfigureAwait(false);
    }

    /// <summary>
    /// Replaces the counted quantity of each count with the adjusted one, then applies the counts.
    /// Counts whose stock moved since they were counted are left in place and reported as a conflict.
    /// </summary>
    public async Task<ErrorOr<Success>> ApplyAdjustedCountsAsync(IEnumerable<CycleCountAdjustment> adjustments, string updatedBy,
        Action<CycleCountComplete> legacyHostTrigger, Action<InventoryCycleCountComplete> newHostTrigger)
    {
        // The adjustments are materialized once, because they are scanned again for each loaded
        // count.
        var list = adjustments.ToList();
        var ids = list.Select(a => a.Id).ToList();
        var counts = await _db.CycleCountsPerformed.Where(c => ids.Contains(c.Id)).ToListAsync().ConfigureAwait(false);
        foreach (var count in counts)
        {
            // When an id appears more than once, the last adjustment wins: (4, 10) then (4, 12)
            // leaves count 4 at 12. Adjustment ids with no count row change nothing here.
            count.Quantity = list.Last(a => a.Id == count.Id).Quantity;
        }

        // The new quantities are saved before the apply, so they stay on the counts even when the
        // apply returns an error or conflicts.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        var applied = await ApplyCountsAsync(ids, updatedBy, legacyHostTrigger, newHostTrigger).ConfigureAwait(false);
        if (applied.IsError)
            return applied.Errors;

        // All conflicts are folded into one Conflict error that gives only their number.
        if (applied.Value.Conflicts.Count > 0)
            return Error.Conflict("General.Conflict", $"{applied.Value.Conflicts.Count} count(s) not applied: stock changed since they were counted.");

        return Result.Success;
    }

    /// <summary>
    /// Opens a recount task under each count, at its location and item, for a counter to take.
    /// </summary>
    public async Task<ErrorOr<Success>> RecountCountsAsync(IEnumerable<int> ids, string updatedBy)
    {
        var idList = ids.ToList();
        // Open tasks are loaded so that a count which already has one is skipped and never gets a
        // second recount task. Unknown ids are ignored as long as at least one count is found.
        var counts = await _db.CycleCountsPerformed.Include(c => c.Location).Include(c => c.OpenTasks)
            .Where(c => idList.Contains(c.Id)).ToListAsync().ConfigureAwait(false);
        if (counts.Count == 0)
            return Error.NotFound("General.NotFound", "No counts found.");

        var now = DateTime.UtcNow;
        foreach (var count in counts.Where(c => c.OpenTasks.Count == 0))
        {
            // The task links to the count through ParentCountId, which is what the recount totals
            // and quick recount assignment test for. It has no device and is Available, so
            // TasksAreAvailable includes it.
            _db.CycleCountTasks.Add(new CycleCountTask
            {
                Location = count.Location,
                ItemMasterId = count.ItemMasterId,
                ParentCountId = count.Id,
                Status = WorkQueueTaskStatus.Available,
                CreatedSource = WorkQueueTaskCreatedSource.Web,
                Group = count.Group,
                CreatedDateTime = now,
                UpdatedDateTime = now,
                UpdatedBy = updatedBy,
            });
        }

        // Returns Success even when every count was skipped.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> RecountLocationCountsAsync(int locationId, string updatedBy)
    {
        var ids = await _db.CycleCountsPerformed.AsNoTracking().Where(c => c.LocationId == locationId)
            .Select(c => c.Id).ToListAsync().ConfigureAwait(false);
        // A location without counts passes an empty list, which RecountCountsAsync reports as
        // NotFound.
        return await RecountCountsAsync(ids, updatedBy).ConfigureAwait(false);
    }

    /// <summary>Removes the counts, the recounts under them and their open tasks, without touching stock.</summary>
    public async Task<ErrorOr<Success>> CancelCountsAsync(IEnumerable<int> ids)
    {
        var idList = ids.ToList();
        // One matching id is enough to pass this check. The full list, unknown ids included, goes
        // on to RemoveCountsAsync, where ids that match nothing delete nothing.
        if (!await _db.CycleCountsPerformed.AnyAsync(c => idList.Contains(c.Id)).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", "No counts found.");

        await RemoveCountsAsync(idList).ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> CancelLocationCountsAsync(int locationId)
    {
        var ids = await _db.CycleCountsPerformed.AsNoTracking().Where(c => c.LocationId == locationId)
            .Select(c => c.Id).ToListAsync().ConfigureAwait(false);
        return await CancelCountsAsync(ids).ConfigureAwait(false);
    }

    /// <summary>
    /// Creates a task at the location locked to the picker and completes it with the picker's count.
    /// </summary>
    public async Task<ErrorOr<int>> CountByPickerAsync(CountByPicker data)
    {
        var location = await _db.Locations.FirstOrDefaultAsync(l => l.Id == data.LocationId).ConfigureAwait(false);
        if (location is null)
            return Error.NotFound("General.NotFound", "Location not found.");

        // Any task at the location blocks the count, whatever its status or device, and that
        // task's id goes into the error metadata.
        var existingTaskId = await _db.CycleCountTasks.Where(t => t.LocationId == data.LocationId)
            .Select(t => (int?)t.Id).FirstOrDefaultAsync().ConfigureAwait(false);
        if (existingTaskId.HasValue)
            return Error.Conflict("CycleCount.LocationHasExistingTask", $"Location already has cycle count task {existingTaskId}.",
                new Dictionary<string, object> { ["LocationHasExistingTaskId"] = existingTaskId.Value });

        var now = DateTime.UtcNow;
        // The task is created InProcess and bound to the device, so it never appears as available.
        // It is saved first so its id exists for the completion call.
        var task = new CycleCountTask
        {
            Location = location,
            ItemMasterId = data.ItemId,
            DeviceId = data.DeviceId,
            Status = WorkQueueTaskStatus.InProcess,
            CreatedSource = data.CreatedSource,
            Group = data.Group ?? string.Empty,
            CreatedDateTime = now,
            UpdatedDateTime = now,
            UpdatedBy = data.UpdatedBy,
        };
        _db.CycleCountTasks.Add(task);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The count is completed as a single item line, with no-op host trigger callbacks. If
        // completion fails its errors are returned, and the task saved above remains.
        var completed = await CompleteCycleCountAsync(data.UserId, data.DeviceId, new PerformCycleCountModel
        {
            TaskId = task.Id,
            LocationId = data.LocationId,
            ItemId = data.ItemId,
            Counts = [new CycleCountItemCount { ItemId = data.ItemId, QtyCounted = data.QuantityCounted }],
        }, _ => { }, _ => { }).ConfigureAwait(false);

        if (completed.IsError)
            return completed.Errors;

        return task.Id;
    }

    /// <summary>
    /// Creates one task per selected location (by item, location or inventory record), skipping
    /// locations that already hold a task.
    /// </summary>
    public async Task<ErrorOr<int>> BulkCreateTasksAsync(BulkCreateCycleCountTasks data)
    {
        // Duplicate ids are dropped so each id yields one selection, and an empty selection is
        // refused.
        var entityIds = data.EntityIds.Distinct().ToList();
        if (entityIds.Count == 0)
            return Error.Validation("CycleCount.Validation", $"At least one {data.Type} id is required.");

        // Each candidate is a location, with the item to count there when the selection names one.
        List<(int LocationId, int? ItemId)> candidates = data.Type switch
        {
            BulkCreateCycleCountTasksType.Location => entityIds.Select(id => (id, (int?)null)).ToList(),
            BulkCreateCycleCountTasksType.Item => (await _db.Inventories.AsNoTracking()
                    .Where(i => entityIds.Contains(i.ItemMasterId) && i.LocationId != null)
                    .Select(i => new { LocationId = i.LocationId!.Value, i.ItemMasterId })
                    .Distinct().ToListAsync().ConfigureAwait(false))
                .Select(i => (i.LocationId, (int?)i.ItemMasterId)).ToList(),
            BulkCreateCycleCountTasksType.Inventory => (await _db.Inventories.AsNoTracking()
                    .Where(i => entityIds.Contains(i.Id) && i.LocationId != null)
                    .Select(i => new { LocationId = i.LocationId!.Value, i.ItemMasterId })
                    .ToListAsync().ConfigureAwait(false))
                .Select(i => (i.LocationId, (int?)i.ItemMasterId)).ToList(),
            _ => [],
        };

        // Item selections give one candidate per distinct location and item, and inventory
        // selections give one per record. Inventory rows without a location are skipped in both.
        // An unmatched type gives no candidates, and nothing is created.
        var locationIds = candidates.Select(c => c.LocationId).Distinct().ToList();
        // Locations are loaded tracked and keyed by id, so candidates naming an unknown location
        // are skipped in the loop.
        var locations = await _db.Locations.Where(l => locationIds.Contains(l.Id)).ToDictionaryAsync(l => l.Id).ConfigureAwait(false);
        // The set starts with every location that already has any task.
        var busyLocationIds = (await _db.CycleCountTasks.Where(t => locationIds.Contains(t.LocationId))
            .Select(t => t.LocationId).ToListAsync().ConfigureAwait(false)).ToHashSet();

        var now = DateTime.UtcNow;
        var created = 0;
        foreach (var (locationId, itemId) in candidates)
        {
            // HashSet.Add returns false for a location already in the set, so busy locations and
            // any later candidate at the same location are both skipped. If items 1 and 2 are both
            // at location 9, only the first of them read gets a task.
            if (!locations.TryGetValue(locationId, out var location) || !busyLocationIds.Add(locationId))
                continue;

            // With Hold set the task is created in the Hold status instead of Available, so
            // TasksAreAvailable leaves it out.
            _db.CycleCountTasks.Add(new CycleCountTask
            {
                Location = location,
                ItemMasterId = itemId,
                DeviceId = data.DeviceId,
                Priority = data.Priority,
                Group = data.Group,
                Status = data.Hold ? WorkQueueTaskStatus.Hold : WorkQueueTaskStatus.Available,
                CreatedSource = data.CreatedSource,
                CreatedDateTime = now,
                UpdatedDateTime = now,
                UpdatedBy = data.UpdatedBy,
            });
            created++;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        // Returns the number of tasks created, which is 0 when every candidate was skipped.
        return created;
    }

    /// <summary>
    /// Untracked, with location, item, lot and user loaded.
    /// </summary>
    private IQueryable<CycleCountPerformed> CountsWithLinks() => _db.CycleCountsPerformed.AsNoTracking()
        .Include(c => c.Location)
        .Include(c => c.ItemMaster)
        .Include(c => c.Lot)
        .Include(c => c.User);

    /// <summary>The available tasks the user may take, narrowed by the user's count restrictions.</summary>
    private async Task<ErrorOr<IQueryable<CycleCountTask>>> AvailableTasksForUserAsync(int userId)
    {
        // Both user checks run before the query is built, and ApplyCountRestrictionAsync then
        // refuses a group without count settings.
        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "Could not find user.");

        if (user.UserGroup is null)
            return Error.NotFound("General.NotFound", "User not assigned to a user group.");

        return await ApplyCountRestrictionAsync(_db.CycleCountTasks.Where(TasksAreAvailable()), user).ConfigureAwait(false);
    }

    private async Task<int> AssignAsync(IQueryable<CycleCountTask> tasks, int deviceId)
    {
        // The ids are read first. A single update statement then sets the device and the Assigned
        // status on those rows and returns how many it changed.
        var ids = await tasks.Select(t => t.Id).ToListAsync().ConfigureAwait(false);
        return await _db.CycleCountTasks.Where(t => ids.Contains(t.Id))
            .ExecuteUpdateAsync(u => u.SetProperty(t => t.DeviceId, deviceId).SetProperty(t => t.Status, WorkQueueTaskStatus.Assigned))
            .ConfigureAwait(false);
    }
}
