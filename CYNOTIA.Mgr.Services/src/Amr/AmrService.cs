/*
 * Manages AMR records, their tasks, task blocks and waypoints through ManagerContext, and returns
 * validation, lookup and conflict cases as ErrorOr errors. Write methods check names, external
 * ids, waypoints, facilities or locations first, then build or edit tracked entities and call
 * SaveChangesAsync themselves. Assignment between robot and task goes through ReassignAsync, Link
 * and Unlink so both sides stay matched. ReassignAsync only edits tracked entities and leaves the
 * save to its caller. Both waypoint delete overloads funnel into one private helper. The
 * SelfPosition waypoint is created lazily the first time it is looked up.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Amr.Models;
using AmrEntity = CYNOTIA.Mgr.Dom.Entities.Amr;

namespace CYNOTIA.Mgr.Services.Amr;

/// <summary>
/// Default implementation of IAmrService. A robot's current task is held on both sides
/// (Amr.CurrentTaskId and AmrTask.CurrentAmrId), so every change of assignment updates both.
/// Robot, waypoint and task external id are unique by name.
/// </summary>
public class AmrService(ManagerContext db) : IAmrService
{
    /// <summary>
    /// Shared by the name getter and the lazy lookup, so both refer to the same waypoint row.
    /// </summary>
    private const string _selfPositionWaypointName = "SelfPosition";

    private readonly ManagerContext _db = db;

    public string GetSelfPositionWaypointName() => _selfPositionWaypointName;

    /// <summary>
    /// The SelfPosition waypoint has no anchor location; it is created the first time it is asked
    /// for.
    /// </summary>
    public async Task<AmrWaypoint> GetSelfPositionWaypointAsync()
    {
        // Tracked query, so the returned waypoint is attached to the context whether it was found
        // or just created.
        AmrWaypoint? waypoint = await _db.AmrWaypoints
            .FirstOrDefaultAsync(w => w.Name == _selfPositionWaypointName)
            .ConfigureAwait(false);

        if (waypoint is null)
        {
            DateTime now = DateTime.UtcNow;
            waypoint = new AmrWaypoint { Name = _selfPositionWaypointName, CreatedDateTime = now, UpdatedDateTime = now };
            _db.AmrWaypoints.Add(waypoint);
            // Saved at once so the new waypoint has its id before it is returned.
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return waypoint;
    }

    public async Task<ErrorOr<int>> CreateAsync(AddOrUpdateAmr data)
    {
        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return Error.Validation("General.Validation", "AMR name can't be blank.");
        }

        // Name uniqueness is checked in code before the insert. The same pattern guards task
        // external ids and waypoint names.
        if (await _db.Amrs.AnyAsync(a => a.Name == data.Name).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"An AMR already exists with the name '{data.Name}'.");
        }

        // The facility is optional. Only a facility id that is given has to exist.
        if (data.FacilityId is { } facilityId && !await _db.Facilities.AnyAsync(f => f.Id == facilityId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find facility.");
        }

        DateTime now = DateTime.UtcNow;
        // New robots start Offline. Optional text fields that are null in the request are stored
        // as empty strings.
        var amr = new AmrEntity
        {
            Name = data.Name,
            Status = AutomationDeviceStatus.Offline,
            HardwareId = data.HardwareId ?? string.Empty,
            IpAddress = data.IpAddress ?? string.Empty,
            Manufacturer = data.Manufacturer ?? string.Empty,
            Model = data.Model ?? string.Empty,
            SerialNumber = data.SerialNumber ?? string.Empty,
            FirmwareVersion = data.FirmwareVersion ?? string.Empty,
            CommissionedDateTime = data.CommissionedDateTime,
            FacilityId = data.FacilityId,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };

        _db.Amrs.Add(amr);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return amr.Id;
    }

    /// <summary>
    /// Blocks without a sequence are numbered by their position in the request, starting at 1.
    /// </summary>
    public async Task<ErrorOr<int>> CreateAmrTaskAsync(AddOrUpdateAmrTask data)
    {
        if (string.IsNullOrWhiteSpace(data.ExternalId))
        {
            return Error.Validation("General.Validation", "Task external id can't be blank.");
        }

        if (await _db.AmrTasks.AnyAsync(t => t.ExternalId == data.ExternalId).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"An AMR task already exists with the external id '{data.ExternalId}'.");
        }

        // Runs before the robot lookup. An empty block list makes CheckWaypointsAsync return null
        // at once.
        if (await CheckWaypointsAsync(data.Blocks.Select(b => b.WaypointId)).ConfigureAwait(false) is { } waypointError)
        {
            return waypointError;
        }

        // Loaded before the task is created, so a missing or busy robot refuses the request before
        // anything is written.
        AmrEntity? amr = null;
        if (data.CurrentAmrId is { } amrId)
        {
            amr = await _db.Amrs.FirstOrDefaultAsync(a => a.Id == amrId).ConfigureAwait(false);
            if (amr is null)
            {
                return Error.NotFound("General.NotFound", "Could not find AMR.");
            }

            // Only a free robot may take a new task here. ReassignAsync, by contrast, accepts a
            // robot already on the same task.
            if (amr.CurrentTaskId is not null)
            {
                return Error.Conflict("General.Conflict", $"AMR '{amr.Name}' already has a current task.");
            }
        }

        DateTime now = DateTime.UtcNow;
        // Example: blocks sent with sequences null, 5, null get 1, 5 and 3, because the fallback
        // is the zero-based index plus one.
        var task = new AmrTask
        {
            ExternalId = data.ExternalId,
            Status = data.Status,
            Blocks = data.Blocks
                .Select((b, i) => new AmrTaskBlock
                {
                    Sequence = b.Sequence ?? i + 1,
                    AssignedWaypointId = b.WaypointId,
                    CreatedDateTime = now,
                    UpdatedDateTime = now,
                })
                .ToList(),
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };

        _db.AmrTasks.Add(task);
        // The first save assigns task.Id, which Link needs for amr.CurrentTaskId. The second save
        // stores the link on both sides.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        if (amr is not null)
        {
            Link(amr, task);
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return task.Id;
    }

    /// <summary>
    /// Without a sequence the block goes after the task's last block.
    /// </summary>
    public async Task<ErrorOr<int>> CreateAmrTaskBlockAsync(AddOrUpdateAmrTaskBlock data)
    {
        if (!await _db.AmrTasks.AnyAsync(t => t.Id == data.TaskId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find AMR task.");
        }

        if (await CheckWaypointsAsync([data.WaypointId]).ConfigureAwait(false) is { } waypointError)
        {
            return waypointError;
        }

        // ?? binds looser than +, so the 1 is added to the stored maximum, not to data.Sequence.
        // Example: stored sequences 1, 2 and 4 give 5. With no blocks, the int? cast makes
        // MaxAsync return null instead of throwing, so the result is 0 + 1 = 1.
        int sequence = data.Sequence
            ?? (await _db.AmrTaskBlocks
                .Where(b => b.TaskId == data.TaskId)
                .MaxAsync(b => (int?)b.Sequence)
                .ConfigureAwait(false) ?? 0) + 1;

        DateTime now = DateTime.UtcNow;
        var block = new AmrTaskBlock
        {
            TaskId = data.TaskId,
            Sequence = sequence,
            AssignedWaypointId = data.WaypointId,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };

        _db.AmrTaskBlocks.Add(block);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return block.Id;
    }

    public async Task<ErrorOr<int>> CreateAmrWaypointAsync(AddOrUpdateAmrWaypoint data)
    {
        // A null exceptId means the name must differ from every stored waypoint.
        if (await ValidateWaypointAsync(data, null).ConfigureAwait(false) is { } error)
        {
            return error;
        }

        DateTime now = DateTime.UtcNow;
        var waypoint = new AmrWaypoint
        {
            Name = data.Name,
            AnchorLocationId = data.AnchorLocationId,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };

        _db.AmrWaypoints.Add(waypoint);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return waypoint.Id;
    }

    /// <summary>
    /// The task is found by its external id. Status and robot are overwritten; the blocks become
    /// the listed ones: a block with an id is updated, one without is added, and stored blocks not
    /// listed are removed.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAmrTaskAsync(AddOrUpdateAmrTask data)
    {
        AmrTask? task = await _db.AmrTasks
            .Include(t => t.Blocks)
            .FirstOrDefaultAsync(t => t.ExternalId == data.ExternalId)
            .ConfigureAwait(false);

        if (task is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find AMR task '{data.ExternalId}'.");
        }

        if (await CheckWaypointsAsync(data.Blocks.Select(b => b.WaypointId)).ConfigureAwait(false) is { } waypointError)
        {
            return waypointError;
        }

        // Indexed by id so listed blocks can be checked and then edited in place.
        var stored = task.Blocks.ToDictionary(b => b.Id);
        // Every listed id is checked before anything changes. An id that belongs to another task
        // therefore fails the whole request with nothing changed.
        if (data.Blocks.FirstOrDefault(b => b.Id is { } id && !stored.ContainsKey(id)) is { } unknownBlock)
        {
            return Error.NotFound("General.NotFound", $"Could not find AMR task block with id '{unknownBlock.Id}' in this task.");
        }

        // Reassignment runs only when the robot differs. ReassignAsync returns its errors before
        // editing anything, so a refused robot leaves the task as loaded.
        if (data.CurrentAmrId != task.CurrentAmrId)
        {
            var assignResult = await ReassignAsync(task, data.CurrentAmrId).ConfigureAwait(false);
            if (assignResult.IsError)
            {
                return assignResult.Errors;
            }
        }

        DateTime now = DateTime.UtcNow;
        // Blocks listed without an id are new, so they never appear in this set. Example: stored
        // blocks 10, 11 and 12, listed as 11 plus one new block, leave 11 edited, 10 and 12
        // removed, and one block added.
        var listed = data.Blocks.Where(b => b.Id is not null).Select(b => b.Id!.Value).ToHashSet();
        _db.AmrTaskBlocks.RemoveRange(task.Blocks.Where(b => !listed.Contains(b.Id)));

        // Walks the request in order so that position i gives the fallback sequence for new
        // blocks. stored[id] cannot miss, since every listed id was checked above.
        for (var i = 0; i < data.Blocks.Count; i++)
        {
            AddOrUpdateAmrTaskBlock item = data.Blocks[i];
            if (item.Id is { } id)
            {
                stored[id].AssignedWaypointId = item.WaypointId;
                // A missing sequence keeps the stored value for an existing block. New blocks fall
                // back to list position i + 1 instead.
                stored[id].Sequence = item.Sequence ?? stored[id].Sequence;
                stored[id].UpdatedDateTime = now;
            }
            else
            {
                task.Blocks.Add(new AmrTaskBlock
                {
                    Sequence = item.Sequence ?? i + 1,
                    AssignedWaypointId = item.WaypointId,
                    CreatedDateTime = now,
                    UpdatedDateTime = now,
                });
            }
        }

        task.Status = data.Status;
        task.UpdatedDateTime = now;

        // One save writes the removals, edits, additions, status and any reassignment together.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> UpdateAmrTaskBlockAsync(AddOrUpdateAmrTaskBlock data)
    {
        // The id is required because the block is looked up by it alone.
        if (data.Id is null)
        {
            return Error.Validation("General.Validation", "AMR task block id is required for update.");
        }

        AmrTaskBlock? block = await _db.AmrTaskBlocks
            .FirstOrDefaultAsync(b => b.Id == data.Id)
            .ConfigureAwait(false);

        if (block is null)
        {
            return Error.NotFound("General.NotFound", "Could not find AMR task block.");
        }

        // Checked after the block is found, so an unknown block reports NotFound before any
        // waypoint error.
        if (await CheckWaypointsAsync([data.WaypointId]).ConfigureAwait(false) is { } waypointError)
        {
            return waypointError;
        }

        block.AssignedWaypointId = data.WaypointId;
        block.Sequence = data.Sequence ?? block.Sequence;
        block.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> UpdateAmrWaypointAsync(AddOrUpdateAmrWaypoint data)
    {
        if (data.Id is null)
        {
            return Error.Validation("General.Validation", "AMR waypoint id is required for update.");
        }

        AmrWaypoint? waypoint = await _db.AmrWaypoints
            .FirstOrDefaultAsync(w => w.Id == data.Id)
            .ConfigureAwait(false);

        if (waypoint is null)
        {
            return Error.NotFound("General.NotFound", "Could not find AMR waypoint.");
        }

        // Passing the waypoint's own id lets it keep its current name.
        if (await ValidateWaypointAsync(data, waypoint.Id).ConfigureAwait(false) is { } error)
        {
            return error;
        }

        waypoint.Name = data.Name;
        // A null AnchorLocationId clears the anchor. That drops the waypoint out of the
        // nearest-waypoint lookup, which loads anchored waypoints only.
        waypoint.AnchorLocationId = data.AnchorLocationId;
        waypoint.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// The robot's current task stays, released from the robot.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(int id)
    {
        // CurrentTask is included because Unlink reads it to clear the task's back-pointer.
        AmrEntity? amr = await _db.Amrs
            .Include(a => a.CurrentTask)
            .FirstOrDefaultAsync(a => a.Id == id)
            .ConfigureAwait(false);

        if (amr is null)
        {
            return Error.NotFound("General.NotFound", "Could not find AMR.");
        }

        // Unlink runs before Remove, so the task stays stored with CurrentAmrId cleared rather
        // than left pointing at the deleted robot.
        Unlink(amr);
        _db.Amrs.Remove(amr);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// The task's blocks go with it, and a robot working on it is released.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteTaskAsync(string externalId)
    {
        // Blocks and CurrentAmr are loaded so the blocks are removed with the task and the robot's
        // CurrentTaskId is cleared in the same save.
        AmrTask? task = await _db.AmrTasks
            .Include(t => t.Blocks)
            .Include(t => t.CurrentAmr)
            .FirstOrDefaultAsync(t => t.ExternalId == externalId)
            .ConfigureAwait(false);

        if (task is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find AMR task '{externalId}'.");
        }

        if (task.CurrentAmr is { } amr)
        {
            Unlink(amr);
        }

        _db.AmrTasks.Remove(task);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Both overloads look the waypoint up and pass it, or null, to DeleteWaypointAsync, which
    /// reports NotFound for null.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAmrWaypointAsync(int id) =>
        await DeleteWaypointAsync(
            await _db.AmrWaypoints.FirstOrDefaultAsync(w => w.Id == id).ConfigureAwait(false)).ConfigureAwait(false);

    /// <summary>
    /// Same as the id overload, but matched by Name.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAmrWaypointAsync(string name) =>
        await DeleteWaypointAsync(
            await _db.AmrWaypoints.FirstOrDefaultAsync(w => w.Name == name).ConfigureAwait(false)).ConfigureAwait(false);

    /// <summary>
    /// A waypoint anchored at the location wins; otherwise the anchored waypoint whose location is
    /// closest on the aisle, row, bay and tier grid, preferring the location's own facility.
    /// </summary>
    public async Task<ErrorOr<AmrWaypoint>> GetNearstAmrWaypointFromLocationIdAsync(int locationId)
    {
        Location? location = await _db.Locations
            .AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == locationId)
            .ConfigureAwait(false);

        if (location is null)
        {
            return Error.NotFound("General.NotFound", "Could not find location.");
        }

        // All anchored waypoints are loaded and ranked in memory, where the grid distance is
        // computed per row.
        var waypoints = await _db.AmrWaypoints
            .AsNoTracking()
            .Include(w => w.AnchorLocation)
            .Where(w => w.AnchorLocation != null)
            .ToListAsync()
            .ConfigureAwait(false);

        // A waypoint in the location's facility beats a closer one elsewhere, and the lowest id
        // breaks ties. Distance is the sum of absolute differences. Example: a location at aisle
        // 2, row 1, bay 4, tier 0 and an anchor at 3, 1, 2, 0 are 1 + 0 + 2 + 0 = 3 apart.
        AmrWaypoint? nearest = waypoints
            .OrderBy(w => w.AnchorLocationId == locationId ? 0 : 1)
            .ThenBy(w => w.AnchorLocation!.FacilityId == location.FacilityId ? 0 : 1)
            .ThenBy(w => Math.Abs(w.AnchorLocation!.Aisle - location.Aisle)
                       + Math.Abs(w.AnchorLocation!.Row - location.Row)
                       + Math.Abs(w.AnchorLocation!.Bay - location.Bay)
                       + Math.Abs(w.AnchorLocation!.Tier - location.Tier))
            .ThenBy(w => w.Id)
            .FirstOrDefault();

        if (nearest is null)
        {
            return Error.NotFound("General.NotFound", "Could not find an AMR waypoint anchored to a location.");
        }

        return nearest;
    }

    public async Task<ErrorOr<Success>> AssignTaskToAmrAsync(string externalTaskId, string amrName)
    {
        AmrTask? task = await _db.AmrTasks
            .FirstOrDefaultAsync(t => t.ExternalId == externalTaskId)
            .ConfigureAwait(false);

        if (task is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find AMR task '{externalTaskId}'.");
        }

        // Projected to int? so that an unknown name gives null instead of 0.
        int? amrId = await _db.Amrs
            .Where(a => a.Name == amrName)
            .Select(a => (int?)a.Id)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (amrId is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find AMR '{amrName}'.");
        }

        // Already assigned to this robot, so it returns success without saving or touching
        // UpdatedDateTime.
        if (task.CurrentAmrId == amrId)
        {
            return Result.Success;
        }

        // ReassignAsync only edits tracked entities. The save below commits both sides together
        // with UpdatedDateTime.
        var result = await ReassignAsync(task, amrId).ConfigureAwait(false);
        if (result.IsError)
        {
            return result.Errors;
        }

        task.UpdatedDateTime = DateTime.UtcNow;
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Moves the task from its current robot, if any, to the robot with amrId (or to none). A
    /// robot that already works on another task is refused.
    /// </summary>
    private async Task<ErrorOr<Success>> ReassignAsync(AmrTask task, int? amrId)
    {
        // A null amrId means unassign: there is no target, and every holder found below is
        // cleared.
        AmrEntity? target = null;
        if (amrId is { } id)
        {
            target = await _db.Amrs.FirstOrDefaultAsync(a => a.Id == id).ConfigureAwait(false);
            if (target is null)
            {
                return Error.NotFound("General.NotFound", "Could not find AMR.");
            }

            // A robot already on this same task is allowed, so reassigning a task to its own robot
            // passes.
            if (target.CurrentTaskId is not null && target.CurrentTaskId != task.Id)
            {
                return Error.Conflict("General.Conflict", $"AMR '{target.Name}' already has a current task.");
            }
        }

        // Collects every robot pointing at the task, plus the robot the task points at, so a
        // mismatched pair is cleared on both ends.
        var holders = await _db.Amrs
            .Where(a => a.CurrentTaskId == task.Id || (task.CurrentAmrId != null && a.Id == task.CurrentAmrId))
            .ToListAsync()
            .ConfigureAwait(false);

        // The target is skipped so its CurrentTaskId is not cleared just before Link sets it
        // again. The context's identity resolution makes a target that is also a holder the same
        // instance.
        foreach (AmrEntity holder in holders.Where(h => h != target))
        {
            holder.CurrentTaskId = null;
        }

        // Cleared first so that with no target the task ends unassigned.
        task.CurrentAmrId = null;
        if (target is not null)
        {
            Link(target, task);
        }

        return Result.Success;
    }

    /// <summary>
    /// Sets both sides of the pair. Both ids must already be assigned, which is why
    /// CreateAmrTaskAsync saves before linking.
    /// </summary>
    private static void Link(AmrEntity amr, AmrTask task)
    {
        amr.CurrentTaskId = task.Id;
        task.CurrentAmrId = amr.Id;
    }

    /// <summary>
    /// Needs amr.CurrentTask loaded.
    /// </summary>
    private static void Unlink(AmrEntity amr)
    {
        // The task side is cleared only when it still points back at this robot, so a task already
        // moved to another robot keeps that assignment.
        if (amr.CurrentTask is { } task && task.CurrentAmrId == amr.Id)
        {
            task.CurrentAmrId = null;
        }

        amr.CurrentTaskId = null;
    }

    private async Task<ErrorOr<Success>> DeleteWaypointAsync(AmrWaypoint? waypoint)
    {
        if (waypoint is null)
        {
            return Error.NotFound("General.NotFound", "Could not find AMR waypoint.");
        }

        // Blocks can't exist without their waypoint, so a waypoint in use is kept rather than
        // taking the task blocks with it.
        if (await _db.AmrTaskBlocks.AnyAsync(b => b.AssignedWaypointId == waypoint.Id).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"AMR waypoint '{waypoint.Name}' is used by task blocks and can't be deleted.");
        }

        // Reached only when no task block refers to the waypoint.
        _db.AmrWaypoints.Remove(waypoint);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    private async Task<Error?> ValidateWaypointAsync(AddOrUpdateAmrWaypoint data, int? exceptId)
    {
        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return Error.Validation("General.Validation", "AMR waypoint name can't be blank.");
        }

        // With a null exceptId the id comparison holds for every row, so any waypoint with the
        // same name is a conflict.
        if (await _db.AmrWaypoints.AnyAsync(w => w.Name == data.Name && w.Id != exceptId).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"An AMR waypoint already exists with the name '{data.Name}'.");
        }

        // The anchor is optional. Only a location id that is given has to exist.
        if (data.AnchorLocationId is { } locationId && !await _db.Locations.AnyAsync(l => l.Id == locationId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find location.");
        }

        return null;
    }

    private async Task<Error?> CheckWaypointsAsync(IEnumerable<int> waypointIds)
    {
        // Duplicates are removed first, so blocks sharing one waypoint need only one match.
        // Example: ids 4, 4, 9 with only 4 stored give ids 4 and 9, found 4, and the error lists
        // 9.
        int[] ids = waypointIds.Distinct().ToArray();
        if (ids.Length == 0)
        {
            return null;
        }

        var found = await _db.AmrWaypoints
            .Where(w => ids.Contains(w.Id))
            .Select(w => w.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        int[] missing = ids.Except(found).ToArray();
        // Returns null when every id is found; callers test the result with an is { } pattern.
        return missing.Length > 0
            ? Error.NotFound("General.NotFound", $"Could not find AMR waypoints: {string.Join(", ", missing)}.")
            : null;
    }
}
