/*
 * Exercises robots, waypoints, tasks and task blocks through IAmrService on FoundationHost,
 * reading stored state back through host.Fresh(). LocationsAsync supplies anchor locations, and
 * failures are checked with ErrorAssert.Fails by error code.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Amr;
using CYNOTIA.Mgr.Services.Amr.Models;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Foundation;

// J19: robots, waypoints, tasks and task blocks through IAmrService.
public class AmrTests
{
    /// <summary>
    /// Stores three locations in aisles 1, 9 and 2 and returns the ids of the first two; A-02 is
    /// read back later by name as the probe location.
    /// </summary>
    private static async Task<(int Near, int Far)> LocationsAsync(FoundationHost host)
    {
        var near = new Location { Name = "A-01", Aisle = 1, Row = 1 };
        var far = new Location { Name = "A-09", Aisle = 9, Row = 1 };
        host.Db.Locations.AddRange(near, far, new Location { Name = "A-02", Aisle = 2, Row = 1 });
        await host.Db.SaveChangesAsync();
        return (near.Id, far.Id);
    }

    [Fact]
    public async Task Task_is_built_assigned_to_a_robot_reworked_and_deleted()
    {
        using var host = new FoundationHost();
        var (near, far) = await LocationsAsync(host);
        var amrs = host.Get<IAmrService>();
        var w1 = (await amrs.CreateAmrWaypointAsync(new AddOrUpdateAmrWaypoint { Name = "W1", AnchorLocationId = near })).Value;
        var w9 = (await amrs.CreateAmrWaypointAsync(new AddOrUpdateAmrWaypoint { Name = "W9", AnchorLocationId = far })).Value;
        var robot = (await amrs.CreateAsync(new AddOrUpdateAmr { Name = "R1", Model = "MiR" })).Value;

        // From A-02 in aisle 2, the expected nearest waypoint is W1, anchored in aisle 1, rather
        // than W9 in aisle 9.
        Assert.Equal("W1", (await amrs.GetNearstAmrWaypointFromLocationIdAsync(host.Db.Locations.Single(l => l.Name == "A-02").Id)).Value.Name);
        var taskId = (await amrs.CreateAmrTaskAsync(new AddOrUpdateAmrTask { ExternalId = "T1", Blocks = [new() { WaypointId = w1 }, new() { WaypointId = w9 }] })).Value;
        Assert.False((await amrs.AssignTaskToAmrAsync("T1", "R1")).IsError);
        // These are the blocks as created, in sequence order, so blocks[1] is the W9 block whose
        // Id the update below keeps.
        var blocks = host.Fresh().AmrTaskBlocks.OrderBy(b => b.Sequence).ToList();
        Assert.False((await amrs.CreateAmrTaskBlockAsync(new AddOrUpdateAmrTaskBlock { TaskId = taskId, WaypointId = w1 })).IsError);
        // The update replaces the task's block list. The kept W9 block takes sequence 1 and the
        // new W1 block gets 2. The two blocks not listed, the first W1 block and the one added
        // just above, are gone, as the check below shows.
        Assert.False((await amrs.UpdateAmrTaskAsync(new AddOrUpdateAmrTask
        {
            ExternalId = "T1", Status = AmrTaskStatus.Assigned, CurrentAmrId = robot,
            Blocks = [new() { Id = blocks[1].Id, WaypointId = w9, Sequence = 1 }, new() { WaypointId = w1 }],
        })).IsError);

        using (var db = host.Fresh())
        {
            var task = await db.AmrTasks.Include(t => t.Blocks).Include(t => t.CurrentAmr).SingleAsync();
            Assert.Equal((robot, "R1", AmrTaskStatus.Assigned), (task.CurrentAmrId!.Value, task.CurrentAmr!.Name, task.Status));
            Assert.Equal([(1, w9), (2, w1)], task.Blocks.OrderBy(b => b.Sequence).Select(b => (b.Sequence, b.AssignedWaypointId)));
            // Creating the robot also stored one AutomationDevice of type Amr.
            Assert.Equal(AutomationDeviceType.Amr, (await db.AutomationDevices.SingleAsync()).Type);
        }

        // W9 is still used by a task block, so deleting it by name is a Conflict; once the task is
        // gone it deletes by id.
        ErrorAssert.Fails(await amrs.DeleteAmrWaypointAsync("W9"), "General.Conflict");
        Assert.False((await amrs.DeleteTaskAsync("T1")).IsError);
        // Deleting the task also clears the robot's CurrentTaskId.
        Assert.Null(host.Fresh().Amrs.Single().CurrentTaskId);
        Assert.False((await amrs.DeleteAmrWaypointAsync(w9)).IsError);
        Assert.False((await amrs.DeleteAsync(robot)).IsError);
        Assert.Equal(["W1"], host.Fresh().AmrWaypoints.Select(w => w.Name));
    }

    [Fact]
    public async Task Self_position_waypoint_is_created_once()
    {
        using var host = new FoundationHost();
        var amrs = host.Get<IAmrService>();
        var first = await amrs.GetSelfPositionWaypointAsync();
        // A second call returns the same waypoint, named as GetSelfPositionWaypointName reports,
        // and only one row is stored.
        Assert.Equal((first.Id, amrs.GetSelfPositionWaypointName()), ((await amrs.GetSelfPositionWaypointAsync()).Id, first.Name));
        Assert.Single(host.Fresh().AmrWaypoints);
    }

    [Fact]
    public async Task Names_must_be_given_and_unique_and_references_must_exist()
    {
        using var host = new FoundationHost();
        var amrs = host.Get<IAmrService>();
        var w = (await amrs.CreateAmrWaypointAsync(new AddOrUpdateAmrWaypoint { Name = "W" })).Value;
        await amrs.CreateAsync(new AddOrUpdateAmr { Name = "R1" });
        await amrs.CreateAsync(new AddOrUpdateAmr { Name = "R2" });
        await amrs.CreateAmrTaskAsync(new AddOrUpdateAmrTask { ExternalId = "T1" });
        await amrs.CreateAmrTaskAsync(new AddOrUpdateAmrTask { ExternalId = "T2" });
        await amrs.AssignTaskToAmrAsync("T1", "R1");

        ErrorAssert.Fails(await amrs.CreateAsync(new AddOrUpdateAmr { Name = " " }), "General.Validation");
        ErrorAssert.Fails(await amrs.CreateAsync(new AddOrUpdateAmr { Name = "R1" }), "General.Conflict");
        ErrorAssert.Fails(await amrs.CreateAmrWaypointAsync(new AddOrUpdateAmrWaypoint { Name = "X", AnchorLocationId = 999 }), "General.NotFound");
        ErrorAssert.Fails(await amrs.CreateAmrTaskAsync(new AddOrUpdateAmrTask { ExternalId = "T1" }), "General.Conflict");
        // Only one waypoint exists, so w + 1 names none and the block fails with NotFound.
        ErrorAssert.Fails(await amrs.CreateAmrTaskAsync(new AddOrUpdateAmrTask { ExternalId = "T3", Blocks = [new() { WaypointId = w + 1 }] }), "General.NotFound");
        // R1 already holds T1, so giving it T2 is a Conflict.
        ErrorAssert.Fails(await amrs.AssignTaskToAmrAsync("T2", "R1"), "General.Conflict");
        ErrorAssert.Fails(await amrs.GetNearstAmrWaypointFromLocationIdAsync(999), "General.NotFound");

        // T1 can move to R2, and the check below shows R1 is left without a task.
        Assert.False((await amrs.AssignTaskToAmrAsync("T1", "R2")).IsError);
        Assert.Equal([("R1", null), ("R2", "T1")], host.Fresh().Amrs.OrderBy(a => a.Name).Select(a => ValueTuple.Create(a.Name, a.CurrentTask == null ? null : a.CurrentTask.ExternalId)));
    }
}
