using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// <para>
/// LEGACY replenishment assignment service. Superseded by the Facility-based
/// flow in <see cref="ReplenishmentService"/> (which is driven by
/// FulfillableConsolidationLines rather than raw ShortAllocations).
/// </para>
/// <para>
/// Safe to delete once no callers remain (grep for ILegacyReplenishmentService).
/// </para>
/// </summary>
public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    /// <summary>
    /// Assigns nearby replenishment tasks to a user based on the user's location and the availability of tasks in their pick area.
    /// </summary>
    public async Task<ErrorOr<int>> AssignNearbyReplenishmentTasksAsync(int? deviceId, int userId,
        string locationName)
    {
        // Matching is case-insensitive because both sides are upper-cased; if several locations
        // match, the first one returned is used.
        var originLocation = await _db.Locations.AsNoTracking()
            .FirstOrDefaultAsync(l => l.Name.ToUpper() == locationName.ToUpper()).ConfigureAwait(false);

        if (originLocation == null)
        {
            return Error.NotFound("General.NotFound", "Could not find location provided.");
        }

        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound("General.NotFound", "Could not find user.");
        }

        if (user.UserGroup == null)
        {
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");
        }

        // LinqKit's And combines the two predicate expressions so the query still translates to
        // SQL.
        var userTasks =
            _db.ReplenishmentTasks.Where(TasksAreAvailable().And(TasksHaveLocation()));

        if (user.UserGroup.ReplenPickSettings.RestrictReplenPickByArea)
        {
            var userAreas = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);
            // An empty area list is rejected rather than falling back to all tasks, so restricted
            // users never get tasks outside their areas.
            if (userAreas.Count() > 0)
                userTasks = userTasks.Where(TasksInAreas(userAreas));
            else
                return Error.Conflict("General.Conflict",
                    "Replen pick is restricted by area and the user does not belong to any areas.");
        }

        // Execute the query to get the task data
        var grouped = await userTasks
            .GroupBy(q => true) // Dummy group to enable aggregation
            .Select(g => new
            {
                AllTaskData = g.Select(q => new
                    { q.Id, PickSequence = (q.Location == null ? 0 : q.Location.PickSequence) }),
                InRowTaskData = g.Where(q => q.Location != null && q.Location.Row == originLocation.Row)
                    .Select(q => new
                    {
                        q.Id, PickSequence = (q.Location == null ? 0 : q.Location.PickSequence)
                    }) // Include IDs and positions within the row
            })
            .FirstOrDefaultAsync().ConfigureAwait(false);

        // When no task matches, grouping by a constant yields no group at all, so an empty task
        // set ends here rather than at the NotFound check below.
        if (grouped == null)
        {
            return Error.Failure("General.Failure", "Could not calculate available task information.");
        }

        if (grouped.AllTaskData.Count() == 0)
        {
            return Error.NotFound("General.NotFound", "No tasks available.");
        }

        List<int> toAssignTaskIds = new List<int>();

        if (grouped.InRowTaskData.Count() > 0)
        {
            // With five or fewer tasks in the row, all of them fit within the five-task limit and
            // are taken without any ordering.
            if (grouped.InRowTaskData.Count() < 6)
            {
                toAssignTaskIds.AddRange(grouped.InRowTaskData.Select(t => t.Id));
            }
            else
            {
                // The row's bounds come from every location in the row, not only the ones with
                // tasks, so they describe the physical row.
                var locationRange = await _db.Locations
                    .Where(l => l.Row == originLocation.Row)
                    .GroupBy(q => true) // Dummy group to enable aggregation
                    .Select(g => new
                    {
                        Lo = g.Min(q => q.PickSequence), // Calculate the entire range of the pick sequences in this row
                        Hi = g.Max(q => q.PickSequence)
                    })
                    .FirstOrDefaultAsync().ConfigureAwait(false);

                if (locationRange == null)
                {
                    return Error.Failure("General.Failure", "Could not calculate location range information.");
                }

                // For example, origin sequence 40 in a row spanning 10 to 60 gives 30 from the low
                // end and 20 from the high end.
                var distFromRowLo = originLocation.PickSequence - locationRange.Lo;
                var distFromRowHi = locationRange.Hi - originLocation.PickSequence;

                // When the origin sits farther from the low end, the five tasks with the highest
                // pick sequences in the row are taken. Otherwise the five lowest are taken, and a
                // tie also goes this way.
                if (distFromRowLo > distFromRowHi)
                {
                    // it's closer to pick a task before the current one in this row
                    var locationsNext = grouped.InRowTaskData
                        .OrderByDescending(t => t.PickSequence)
                        .Select(t => t.Id).Take(5);

                    toAssignTaskIds.AddRange(locationsNext);
                }
                else
                {
                    var locationsPrev = grouped.InRowTaskData
                        .OrderBy(t => t.PickSequence)
                        .Select(t => t.Id).Take(5);

                    toAssignTaskIds.AddRange(locationsPrev);
                }
            }
        }
        else
        {
            // This branch only runs when no task shares the origin's row, so the tasks are chosen
            // by pick sequence alone.
            if (grouped.AllTaskData.Count() > 0)
            {
                var firstGreaterLocationPickSequence = 0;
                var firstGreaterLocationDist = 0;
                var firstGreaterLocation = grouped.AllTaskData.Where(t => t.PickSequence > originLocation.PickSequence)
                    .OrderBy(t => t.PickSequence).ToList();
                var firstLesserLocationDist = 0;
                var firstLesserLocation = grouped.AllTaskData.Where(t => t.PickSequence < originLocation.PickSequence)
                    .OrderByDescending(t => t.PickSequence).ToList();

                // Ids are added here only when one side has no tasks; the later comparison then
                // adds nothing, because the empty side keeps distance 0 and counts as nearer.
                if (firstGreaterLocation.Count > 0 && firstGreaterLocation.First() != null)
                {
                    firstGreaterLocationPickSequence = firstGreaterLocation.First().PickSequence;
                    firstGreaterLocationDist =
                        firstGreaterLocationPickSequence - originLocation.PickSequence;
                }
                else if (firstLesserLocation != null && firstLesserLocation.Count > 0)
                {
                    // no tasks ahead, add the ones we found that are behind
                    var lesserLocations =
                        firstLesserLocation.Select(t => t.Id).Take(5);
                    toAssignTaskIds.AddRange(lesserLocations);
                }

                if (firstLesserLocation != null && firstLesserLocation.Count > 0 &&
                    firstLesserLocation.First() != null)
                {
                    firstLesserLocationDist = originLocation.PickSequence - firstLesserLocation.First().PickSequence;
                }
                else if (firstGreaterLocation.Count > 0)
                {
                    // no tasks behind, add the ones we found that are ahead
                    var greaterLocations =
                        firstGreaterLocation.Select(t => t.Id).Take(5);
                    toAssignTaskIds.AddRange(greaterLocations);
                }

                // When both distances are equal, neither block adds anything, and only the ids
                // added above are assigned.
                if (firstGreaterLocationDist < firstLesserLocationDist)
                {
                    // closer to pick a task ahead of the current one
                    var locationsNext = firstGreaterLocation
                        .Select(t => t.Id).Take(5);
                    toAssignTaskIds.AddRange(locationsNext);
                }
                else if (firstLesserLocationDist < firstGreaterLocationDist && firstLesserLocation != null)
                {
                    // closer to pick a task behind the current one
                    var locationsPrev = firstLesserLocation
                        .Select(t => t.Id).Take(5);
                    toAssignTaskIds.AddRange(locationsPrev);
                }
            }
        }

        // Returns 0 rather than an error when tasks exist but none were selected.
        if (toAssignTaskIds.Count > 0)
        {
            // One timestamp is taken for the update.
            var now = DateTime.UtcNow;

            // Contains becomes an SQL IN filter, so each matching row is updated once even if an
            // id is repeated. The update runs directly in the database, bypasses change tracking,
            // and returns the number of rows affected.
            var rows =
                await _db.ReplenishmentTasks.Where(q => toAssignTaskIds.Contains(q.Id))
                    .ExecuteUpdateAsync(setters => setters
                        .SetProperty(b => b.UpdatedBy, user.UserName)
                        .SetProperty(b => b.DeviceId, deviceId)
                        .SetProperty(b => b.UpdatedDateTime, now)
                    ).ConfigureAwait(false);

            return rows;
        }

        return 0;
    }
}
