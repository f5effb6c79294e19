using System.Linq.Expressions;
using Dapper;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment;

public partial class ReplenishmentService
{
    /// <summary>
    /// Assigns up to five available tasks to the device and user, preferring tasks in the origin
    /// location's row. Returns the number of tasks assigned, or an error when the location, user,
    /// user group or task data is missing.
    /// </summary>
    public async Task<ErrorOr<int>> QuickAssignNearbyTasksAsync(int userId, int deviceId, string locationName)
    {
        // Both sides are upper-cased, so the name match ignores case. If several locations match,
        // the first one returned is used.
        Location? originLocation = await dbContext.Locations
            .AsNoTracking()
            .Where(l =>
                l.Name.ToUpper() == locationName.ToUpper())
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (originLocation == null)
            return ReplenishmentErrors.LocationNotFound;

        var user = await userService.GetUserByIdAsync(userId)
            .ConfigureAwait(false);

        if (user == null)
            return ReplenishmentErrors.UserNotFound;

        if (user.UserGroup == null)
            return ReplenishmentErrors.UserGroupMissing;

        // Only tasks that are available and have a location are considered.
        var q = dbContext.ReplenishmentTasks
            .Where(TasksAreAvailable().And(TasksHaveLocation()));

        // grab zones the user is allowed to work in, if restricted.
        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByZone)
        {
            var zones = await userService.GetUserZoneIdsAsync(user.Id)
                .ConfigureAwait(false);

            // An empty zone list leaves the query unfiltered, so a zone-restricted user with no
            // zones still sees every available task.
            if (zones.Count() > 0)
                q = q.Where(TasksInZones(zones));
        }

            // Grouping on a constant folds every matching task into one group, so the full list
            // and the in-row list come back in one query. With no matching tasks there is no
            // group, and the result is null.
            var rv = await q
                .GroupBy(q => true)
                .Select(g => new
                {
                    AllTaskData = g
                        .Select(q => new
                        {
                            q.Id,
                            PickSequence = q.Location == null ? 0 : q.Location!.PickSequence
                        }),
                    InRowTaskData = g
                             .Where(q => q.Location != null && q.Location.Row == originLocation!.Row)
                             .Select(q => new
                             {
                                 q.Id,
                                 PickSequence = q.Location == null ? 0 : q.Location!.PickSequence
                             }),
                })
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

        if (rv == null)
            return ReplenishmentErrors.AvailableTaskInfoCalcFailed;

        if (!rv.AllTaskData.Any())
            return ReplenishmentErrors.NoTasksAvailable;

        // This is the maximum number of tasks assigned in one call.
        const int maxBatchSize = 5;

        List<int> toAssignTaskIds = [];

        // prefer inrow replen locations
        if (rv.InRowTaskData.Any())
        {
            // Five or fewer in-row tasks are all taken without any ordering.
            if (rv.InRowTaskData.Count() <= maxBatchSize)
                toAssignTaskIds.AddRange(rv.InRowTaskData.Select(t => t.Id));
            else
            {
                // we want to grab the 5 that are closest to the tasks below us.
                // for now just a closely sorted list.

                var loLocCount = await dbContext.Locations
                    .Where(l => l.Row == originLocation!.Row)
                    .GroupBy(q => true)
                    .Select(l => new
                    {
                        Lo = l.Min(q => q.PickSequence),
                        Hi = l.Max(q => q.PickSequence)
                    })
                    .FirstOrDefaultAsync()
                    .ConfigureAwait(false);

                if (loLocCount == null)
                    return ReplenishmentErrors.LocationRangeCalcFailed;

                // These are the distances from the origin to the lowest and highest pick sequence
                // in its row. With Lo 10, Hi 50 and origin 40, this side is 30 and the other is
                // 10, so the five highest pick sequences are taken.
                int aboveOrBelowTotal = originLocation!.PickSequence - loLocCount.Lo;
                int aboveTotal = loLocCount.Hi - originLocation.PickSequence; 

                // When both distances are equal, the else branch takes the lowest pick sequences.
                if (aboveOrBelowTotal > aboveTotal)
                {
                    // we have more tasks below us - prefer tasks below us (higher pick sequence values)
                    var selectedIds = rv.InRowTaskData.OrderByDescending(t => t.PickSequence)
                        .Select(t => t.Id)
                        .Take(maxBatchSize);
                    toAssignTaskIds.AddRange(selectedIds);
                }
                else
                {
                    // we have more tasks above us (or an even amount) - prefer tasks above us (lower pick sequence values).
                    var selectedIds = rv.InRowTaskData.OrderBy(t => t.PickSequence)
                        .Select(t => t.Id)
                        .Take(maxBatchSize);
                    toAssignTaskIds.AddRange(selectedIds);
                }
            }
        }
        else
        {

            // if there are no inrow replen locations, try and select 5 closest to the original location.
            // move down first, then up, so we dont split the up/down the rows.

            if (rv.AllTaskData.Any())
            {

                int laboveSequence = 0;

                int aboveSequence = 0;

                // grab all locations below our current location (we want to only try and pick locations below our current pick location).
                // always get the first, it the one that is closest. 
                var alocToBelow = rv.AllTaskData
                    .Where(t => originLocation.PickSequence > t.PickSequence)
                    .OrderByDescending(t => t.PickSequence)
                    .ToList();

                // grab all above original location (closest first)
                var aLocToAbove = rv.AllTaskData
                    .Where(t => originLocation.PickSequence < t.PickSequence)
                    .OrderBy(t => t.PickSequence)
                    .ToList();

                // if there is a location below us, measure the distance to the closest one
                if (alocToBelow.Count > 0 && alocToBelow.First() != null)
                {
                    // The list is sorted by descending pick sequence, so its first entry is the
                    // nearest task below the origin.
                    laboveSequence = alocToBelow.First()!.PickSequence;
                    aboveSequence = originLocation.PickSequence - laboveSequence;
                }
                // otherwise take the locations above us
                else if (aLocToAbove != null && aLocToAbove.Count > 0)
                {
                    var selectedIds = aLocToAbove
                        .Select(t => t.Id)
                        .Take(maxBatchSize);

                    toAssignTaskIds.AddRange(selectedIds);
                }

                int belowSequence = 0;
                if (aLocToAbove != null && aLocToAbove.Count > 0 && aLocToAbove.First() != null)
                {
                    // The list is sorted by ascending pick sequence, so its first entry is the
                    // nearest task above the origin.
                    belowSequence = aLocToAbove.First()!.PickSequence - originLocation.PickSequence;
                }
                else if (alocToBelow.Count > 0)
                {
                    var selectedIds = alocToBelow
                        .Select(t => t.Id)
                        .Take(maxBatchSize);

                    toAssignTaskIds.AddRange(selectedIds);
                }

                // This compares the gap to the nearest task below the origin with the gap to the
                // nearest task above it. When the gaps are equal, the tasks below are taken.
                if (aboveSequence <= belowSequence)
                {
                    // get 5 of our locations that are below us
                    var selectedIds = alocToBelow.Select(t => t.Id)
                        .Take(maxBatchSize);
                    toAssignTaskIds.AddRange(selectedIds);
                }
                else if (belowSequence < aboveSequence && aLocToAbove != null)
                {
                    // get 5 of our locations that are above us
                    var selectedIds = aLocToAbove.Select(t => t.Id)
                        .Take(maxBatchSize);
                    toAssignTaskIds.AddRange(selectedIds);
                }
            }
        }

        // The value returned is the number of rows the update changed.
        if (toAssignTaskIds.Count > 0)
        {
            // A single timestamp is taken so every task in the batch gets the same AssignedAt.
            var now = DateTime.UtcNow;
            // first try and assign tasks (assumes this miniwms instance is the only thing trying to assign tasks)
            return await dbContext.ReplenishmentTasks
                .Where(q => toAssignTaskIds.Contains(q.Id))
                .ExecuteUpdateAsync(u => u
                    .SetProperty(t => t.DeviceId, deviceId)
                    .SetProperty(t => t.Status, WorkQueueTaskStatus.Assigned)
                    .SetProperty(t => t.UpdatedBy, user.UserName)
                    .SetProperty(t => t.UpdatedDateTime, now))
                .ConfigureAwait(false);
        }
        else
        {
            // Nothing was selected, so no update is sent.
            return 0;
        }
    }
}
