/*
 * Assigns a small batch of available cycle count tasks near a scanned location to a device. The
 * location is matched by name without regard to case, the user must exist and belong to a user
 * group, and the task pool is narrowed by the availability filter and then by the user's count
 * restriction. One grouped query returns every available task's pick sequence, plus the subset in
 * the origin's row. Tasks are chosen from that row if it has any, otherwise from the nearer side
 * of the origin across all tasks. The chosen tasks are marked Assigned to the device in one bulk
 * update, and the affected row count is returned.
 */
using ErrorOr;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.CycleCounts;

public partial class CycleCountService : ICycleCountService
{
    public async Task<ErrorOr<int>> QuickAssignNearbyTasksAsync(int userId, int deviceId, string locationName)
    {
        // The scan is normalized before the lookup, and both sides are upper-cased in the
        // comparison, so a scanned name still matches a stored name that differs only in case.
        locationName = locationName.NormalizeScan();

        Location? originLocation = await _db.Locations.AsNoTracking().FirstOrDefaultAsync(l =>
            l.Name.ToUpper() == locationName.ToUpper()).ConfigureAwait(false);

        if (originLocation is null)
        {
            return Error.NotFound(description: "Could not find location provided.");
        }

        User? user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);

        if (user is null)
        {
            return Error.NotFound(description: "Could not find user.");
        }

        if (user.UserGroup is null)
        {
            return Error.NotFound(description: "User not assigned to a user group.");
        }

        IQueryable<CycleCountTask> query = _db.CycleCountTasks.Where(TasksAreAvailable());

        // Any error from applying the user's count restriction is returned as is, before any task
        // data is read.
        ErrorOr<IQueryable<CycleCountTask>> queryResponse =
            await ApplyCountRestrictionAsync(query, user).ConfigureAwait(false);

        if (queryResponse.IsError)
        {
            return queryResponse.Errors;
        }

        query = queryResponse.Value;

        // Grouping on a constant puts every filtered task into one group, so a single round trip
        // yields both lists. Tasks without a location get pick sequence 0, and only tasks with a
        // location can appear in the row list.
        var rawTaskData = await query.GroupBy(_ => true).Select(g => new
        {
            AllTaskData = g.Select(q => new
            {
                q.Id,
                PickSequence = q.Location == null ? 0 : q.Location.PickSequence,
            }),
            InRowTaskData = g.Where(q => q.Location != null && q.Location.Row == originLocation.Row).Select(q =>
                new
                {
                    q.Id,
                    PickSequence = q.Location == null ? 0 : q.Location.PickSequence
                })
        }).FirstOrDefaultAsync().ConfigureAwait(false);

        // This is null when the grouped query returns no row.
        if (rawTaskData is null)
        {
            return Error.Failure(description: "Could not calculate available task information.");
        }

        if (rawTaskData.AllTaskData.Count() == 0)
        {
            // No tasks available
            return Error.Conflict(description: "No tasks available.");
        }

        var toAssignTaskIds = new List<int>();

        // A row holding one to five available tasks has all of them assigned, regardless of
        // QuickAssignTaskCount.
        if (rawTaskData.InRowTaskData.Count() > 0 && rawTaskData.InRowTaskData.Count() < 6)
        {
            toAssignTaskIds.AddRange(rawTaskData.InRowTaskData.Select(t => t.Id));
        }
        else if (rawTaskData.InRowTaskData.Count() >= 6)
        {
            // The range spans every location in the row, not only those with tasks, so it shows
            // where the origin sits within the whole row.
            var rangeInfo = await _db.Locations.Where(l => l.Row == originLocation.Row).GroupBy(_ => true).Select(
                g => new
                {
                    Lo = g.Min(q => q.PickSequence),
                    Hi = g.Max(q => q.PickSequence),
                }).FirstOrDefaultAsync().ConfigureAwait(false);

            if (rangeInfo is null)
            {
                return Error.NotFound(description: "Could not calculate location range information.");
            }

            var loDist = originLocation.PickSequence - rangeInfo.Lo;
            var hiDist = rangeInfo.Hi - originLocation.PickSequence;

            // For example, with the row spanning 10 to 50 and the origin at 45, loDist is 35 and
            // hiDist is 5, so the in-row tasks with the highest pick sequences are taken. With the
            // origin at 30, both distances are 20 and the lowest are taken.
            if (loDist > hiDist)
            {
                // Confg to the right
                var tasks = rawTaskData.InRowTaskData.OrderByDescending(t => t.PickSequence).Select(t => t.Id).Take(QuickAssignTaskCount);
                toAssignTaskIds.AddRange(tasks);
            }
            else
            {
                // Confg to the left
                var tasks = rawTaskData.InRowTaskData.OrderBy(t => t.PickSequence).Select(t => t.Id).Take(QuickAssignTaskCount);
                toAssignTaskIds.AddRange(tasks);
            }
        }
        else if (rawTaskData.AllTaskData.Count() > 0)
        {
            // Each distance stays 0 when its side has no tasks. Tasks at exactly the origin's pick
            // sequence fall in neither list.
            var closestMinDist = 0;
            var closestMaxDist = 0;

            // Look for 5 in a direction, left then right
            var minData = rawTaskData.AllTaskData
                .Where(l => l.PickSequence < originLocation.PickSequence)
                .OrderByDescending(t => t.PickSequence)
                .ToList();

            var maxData = rawTaskData.AllTaskData
                .Where(l => l.PickSequence > originLocation.PickSequence)
                .OrderBy(t => t.PickSequence)
                .ToList();

            // If no task lies below the origin, the tasks above are taken here. The later
            // comparison then takes from the empty lower list, so no task is added twice.
            if (minData.Count() > 0 && minData.First() != null)
            {
                closestMinDist = minData.First().PickSequence;
                closestMinDist = originLocation.PickSequence - closestMinDist;
            }
            else if (maxData != null && maxData.Count() > 0)
            {
                // There should always be one if we have data but just in case
                var tasks = maxData.Select(t => t.Id).Take(QuickAssignTaskCount);
                toAssignTaskIds.AddRange(tasks);
            }

            // Likewise, with nothing above the origin, the lower tasks are taken here.
            // closestMinDist is then above 0, so the comparison picks the empty upper list.
            if (maxData != null && maxData.Count() > 0 && maxData.First() != null)
            {
                closestMaxDist = maxData.First().PickSequence;
                closestMaxDist = closestMaxDist - originLocation.PickSequence;
            }
            else if (minData.Count() > 0)
            {
                // There should always be one if we have data but just in case
                var tasks = minData.Select(t => t.Id).Take(QuickAssignTaskCount);
                toAssignTaskIds.AddRange(tasks);
            }

            // The nearer side wins. For example, with the origin at 40, a task at 37 beats one at
            // 44, so up to five tasks below are taken. On equal distances the tasks below are taken.
            if (closestMinDist <= closestMaxDist)
            {
                var tasks = minData.Select(t => t.Id).Take(QuickAssignTaskCount);
                toAssignTaskIds.AddRange(tasks);
            }
            else if (closestMaxDist < closestMinDist && maxData is not null)
            {
                var tasks = maxData.Select(t => t.Id).Take(QuickAssignTaskCount);
                toAssignTaskIds.AddRange(tasks);
            }
        }

        // When every available task sits at the origin's pick sequence, no id is chosen and 0 is
        // returned without an update.
        if (toAssignTaskIds.Count > 0)
        {
            // ExecuteUpdateAsync runs one set-based UPDATE without loading or tracking the tasks,
            // and returns the number of rows it changed.
            var res = await _db.CycleCountTasks.Where(q => toAssignTaskIds.Contains(q.Id))
                .ExecuteUpdateAsync(u => u.SetProperty(q => q.DeviceId, deviceId).SetProperty(q => q.Status, WorkQueueTaskStatus.Assigned)).ConfigureAwait(false);

            return res;
        }

        return 0;
    }
}
