/*
 * Performs bulk operations on work queue task rows for a grid view: it reads a projected list, and
 * it holds, releases, reprioritises, groups, assigns or unassigns a device for, and deletes
 * selected tasks by ID. Each mutating method first validates the ID list and, where one is taken,
 * the user name, and returns ErrorOr validation errors instead of throwing. Most updates run as
 * one set-based UPDATE through ExecuteUpdateAsync. Release and delete instead load tracked
 * entities and commit them with SaveChangesAsync. A successful call returns a count of affected
 * rows, and each updating call stamps one shared UTC time on every row it touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.WorkQueue.Models;

namespace CYNOTIA.Mgr.Services.WorkQueue;

public class WorkQueueService : IWorkQueueService
{
    /// <summary>
    /// A single context serves both set-based updates and change-tracked saves, so SaveChangesAsync
    /// here also commits any other changes this instance is already tracking.
    /// </summary>
    private readonly ManagerContext _db;

    public WorkQueueService(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Projects each task into a grid row inside the database query. Enum fields and UpdatedBy
    /// become strings, DeviceName is null when no device is linked, and both timestamps are
    /// converted to UTC.
    /// </summary>
    public async Task<IEnumerable<WorkQueueGridItem>> GetWorkTaskGridDataAsync()
    {
        var rows = await _db.WorkQueueTasks
            .Include(wqt => wqt.Device)
            .Select(t => new WorkQueueGridItem
            {
                Id = t.Id,
                Type = t.Type.ToString(),
                Status = t.Status.ToString(),
                CreatedSource = t.CreatedSource.ToString(),
                Priority = t.Priority,
                RequestCount = t.RequestCount,
                Group = t.Group,
                DeviceId = t.DeviceId,
                DeviceName = t.Device == null ? null : t.Device.Name,
                UpdatedBy = t.UpdatedBy.ToString(),
                UpdatedDateTime = t.UpdatedDateTime.ToUniversalTime(),
                CreatedDateTime = t.CreatedDateTime.ToUniversalTime()
            }).ToListAsync()
            .ConfigureAwait(false);
        return rows;
    }

    public async Task<ErrorOr<int>> HoldTasksAsync(IEnumerable<int> taskIds, string updatedBy)
    {
        // Count() enumerates the sequence, and a null sequence throws instead of returning this
        // error.
        if (taskIds.Count() == 0)
        {
            return Error.Validation("General.Validation", "At least one task must be provided.");
        }

        // A null, empty or whitespace-only user name is rejected here.
        if (string.IsNullOrEmpty(updatedBy) || string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }


        // Captured once so that every updated row gets an identical timestamp.
        var now = DateTime.UtcNow;

        // Tasks already on hold or failed are left out, so the count covers only rows that
        // actually changed. For example, IDs 1, 2 and 3, where 2 is Failed, return 2. Contains
        // becomes an IN list in SQL, and ExecuteUpdateAsync runs at once without SaveChangesAsync.
        return await _db.WorkQueueTasks.Where(t => taskIds.Contains(t.Id) && t.Status != WorkQueueTaskStatus.Hold
                                                                          && t.Status != WorkQueueTaskStatus.Failed)
            .ExecuteUpdateAsync(x =>
                    x.SetProperty(t => t.Status, t => WorkQueueTaskStatus.Hold)
                        .SetProperty(t => t.UpdatedBy, t => updatedBy)
                        .SetProperty(t => t.UpdatedDateTime, t => now))
            .ConfigureAwait(false);

    }

    public async Task<ErrorOr<int>> ReleaseTasksAsync(IEnumerable<int> taskIds, string updatedBy)
    {
        if (taskIds.Count() == 0)
        {
            return Error.Validation("General.Validation", "At least one task must be provided.");
        }

        if (string.IsNullOrEmpty(updatedBy) || string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }


        // Only held tasks are loaded, as tracked entities, because the new status depends on each
        // row's DeviceId and can't be set by one uniform UPDATE.
        var rows = await _db.WorkQueueTasks.Where(t => taskIds.Contains(t.Id)
                                                       && t.Status == WorkQueueTaskStatus.Hold).ToListAsync()
            .ConfigureAwait(false);
        var now = DateTime.UtcNow;

        foreach (var row in rows)
        {
            // A held task with no device goes back to Available, while one still linked to a
            // device returns to Assigned.
            if (row.DeviceId is null)
            {
                row.Status = WorkQueueTaskStatus.Available;

            }
            else
            {
                row.Status = WorkQueueTaskStatus.Assigned;
            }

            row.UpdatedBy = updatedBy;
            row.UpdatedDateTime = now;
        }

        // Unknown IDs and tasks that aren't held add nothing, so a call that matches nothing
        // returns 0 rather than an error.
        return await _db.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task<ErrorOr<int>> SetPriorityAsync(IEnumerable<int> taskIds, int priority, string updatedBy)
    {
        if (taskIds.Count() == 0)
        {
            return Error.Validation("General.Validation", "At least one task must be provided.");
        }

        if (string.IsNullOrEmpty(updatedBy) || string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }

        // Any priority from 1 upward is accepted, and 0 or negatives are rejected.
        if (priority < 1)
        {
            return Error.Validation("General.Validation", "Priority must be greater than or equal to 1.");
        }

        var now = DateTime.UtcNow;

        // Applied whatever the task's status, including held and failed tasks.
        return await _db.WorkQueueTasks.Where(t => taskIds.Contains(t.Id))
            .ExecuteUpdateAsync(x =>
                    x.SetProperty(t => t.Priority, t => priority)
                        .SetProperty(t => t.UpdatedBy, t => updatedBy)
                        .SetProperty(t => t.UpdatedDateTime, t => now))
            .ConfigureAwait(false);
    }

    public async Task<ErrorOr<int>> SetGroupAsync(IEnumerable<int> taskIds, string group, string updatedBy)
    {
        if (taskIds.Count() == 0)
        {
            return Error.Validation("General.Validation", "At least one task must be provided.");
        }

        if (string.IsNullOrEmpty(updatedBy) || string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }

        // A blank group is refused here; ClearGroupAsync is the path that writes null.
        if (string.IsNullOrEmpty(group) || string.IsNullOrWhiteSpace(group))
        {
            return Error.Validation("General.Validation", "Group can't be blank.");
        }

        var now = DateTime.UtcNow;

        return await _db.WorkQueueTasks.Where(t => taskIds.Contains(t.Id))
            .ExecuteUpdateAsync(x =>
                x.SetProperty(t => t.Group, t => group)
                    .SetProperty(t => t.UpdatedBy, t => updatedBy)
                    .SetProperty(t => t.UpdatedDateTime, t => now)).ConfigureAwait(false);
    }

    public async Task<ErrorOr<int>> ClearGroupAsync(IEnumerable<int> taskIds, string updatedBy)
    {
        if (taskIds.Count() == 0)
        {
            return Error.Validation("General.Validation", "At least one task must be provided.");
        }

        if (string.IsNullOrEmpty(updatedBy) || string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }

        var now = DateTime.UtcNow;

        return await _db.WorkQueueTasks.Where(t => taskIds.Contains(t.Id))
            .ExecuteUpdateAsync(x =>
                x.SetProperty(t => t.Group, t => null as string)
                    .SetProperty(t => t.UpdatedBy, t => updatedBy)
                    .SetProperty(t => t.UpdatedDateTime, t => now)).ConfigureAwait(false);
    }

    /// <summary>
    /// Assigns work queue tasks to an available device. Task updates are skipped for tasks that have failed.
    /// </summary>
    /// <returns>The count of task records updated.</returns>
    public async Task<ErrorOr<int>> AssignDeviceAsync(IEnumerable<int> taskIds, int deviceId, string updatedBy)
    {
        if (taskIds.Count() == 0)
        {
            return Error.Validation("General.Validation", "At least one task must be provided.");
        }

        if (string.IsNullOrEmpty(updatedBy) || string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }

        // The device is checked before any task is touched, so an unknown device returns NotFound
        // and leaves every row unchanged.
        var hasDevice = await _db.Devices.AnyAsync(d => d.Id == deviceId).ConfigureAwait(false);

        if (!hasDevice)
        {
            return Error.NotFound("General.NotFound", "Could not find device.");
        }

        var now = DateTime.UtcNow;

        // Every matching task that isn't failed becomes Assigned, including held ones, which this
        // call takes off hold.
        return await _db.WorkQueueTasks.Where(t => taskIds.Contains(t.Id)
                                                   && t.Status != WorkQueueTaskStatus.Failed)
            .ExecuteUpdateAsync(x =>
                x.SetProperty(t => t.DeviceId, t => deviceId)
                    .SetProperty(t => t.Status, t => WorkQueueTaskStatus.Assigned)
                    .SetProperty(t => t.UpdatedBy, t => updatedBy)
                    .SetProperty(t => t.UpdatedDateTime, t => now)).ConfigureAwait(false);
    }

    /// <summary>
    /// Sets the task device_id reference to null and updates the status to PENDING.
    /// </summary>
    /// <returns>The count of task records updated.</returns>
    public async Task<ErrorOr<int>> ClearDeviceAsync(IEnumerable<int> taskIds, string updatedBy)
    {
        if (taskIds.Count() == 0)
        {
            return Error.Validation("General.Validation", "At least one task must be provided.");
        }

        if (string.IsNullOrEmpty(updatedBy) || string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }

        var now = DateTime.UtcNow;

        // There is no status filter here: every listed task, whether failed or held, loses its
        // device and becomes Available.
        return await _db.WorkQueueTasks.Where(t => taskIds.Contains(t.Id))
            .ExecuteUpdateAsync(x =>
                x.SetProperty(t => t.DeviceId, t => null as int?)
                    .SetProperty(t => t.Status, t => WorkQueueTaskStatus.Available)
                    .SetProperty(t => t.UpdatedBy, t => updatedBy)
                    .SetProperty(t => t.UpdatedDateTime, t => now)).ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes the tasks associated with the specified IDs, except for the tasks that have failed.
    /// </summary>
    /// <returns>The number of task records deleted.</returns>
    public async Task<ErrorOr<int>> DeleteAsync(IEnumerable<int> taskIds)
    {
        if (taskIds.Count() == 0)
        {
            return Error.Validation("General.Validation", "At least one task must be provided.");
        }

        // Failed tasks are filtered out before removal, so they survive the call.
        var rows = await _db.WorkQueueTasks.Where(t => taskIds.Contains(t.Id) && t.Status != WorkQueueTaskStatus.Failed).ToListAsync()
            .ConfigureAwait(false);

        _db.WorkQueueTasks.RemoveRange(rows);
        var rowsChanged = await _db.SaveChangesAsync().ConfigureAwait(false);

        // Reached when every ID was unknown or failed. For example, IDs 7 and 8 that are both
        // Failed give this Failure with nothing deleted.
        if (rowsChanged == 0)
        {
            return Error.Failure("General.Failure", "Failed to delete task(s)");
        }

        // Partial success is still returned as an error, even though the rows that were found are
        // already deleted. For example, five IDs with three deletable give a Conflict naming 2.
        // Duplicate IDs are counted twice, so [4,4] with task 4 deleted also gives a Conflict
        // naming 1.
        if (taskIds.Count() - rows.Count > 0)
        {
            return Error.Conflict("General.Conflict", $"{taskIds.Count() - rows.Count} task(s) failed to delete.");
        }

        return rowsChanged;
    }
}
