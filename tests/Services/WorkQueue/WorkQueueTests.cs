/*
 * Tests the work queue service's bulk operations on replenishment tasks: hold, release, device and
 * group assignment, priority, clearing and delete. Each test resolves the service from its own
 * CartsHost. The tests check how many rows each call reports changed, the grid listing, and the
 * validation, not-found and failure errors.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.WorkQueue;
using CYNOTIA.Tests.Services.Carts;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.WorkQueue;

/// <summary>J43 work queue on the SQLite stand-in (EF LINQ and set-based updates only; no SQL
/// Server needed).</summary>
public class WorkQueueTests
{
    /// <summary>
    /// Each task gets a new item whose number is a 32-digit hex Guid, so seeded tasks never share
    /// an item number.
    /// </summary>
    private static ReplenishmentTask Task(WorkQueueTaskStatus status) => new() { Status = status, UpdatedBy = "seed", ItemMaster = new ItemMaster { ItemNumber = Guid.NewGuid().ToString("N") } };

    [Fact]
    public async Task J43_work_queue_listing_hold_assign_release_and_delete()
    {
        using var host = new CartsHost();
        var device = new Device { Name = "Tablet 1" };
        var a = Task(WorkQueueTaskStatus.Available);
        var b = Task(WorkQueueTaskStatus.Available);
        var failed = Task(WorkQueueTaskStatus.Failed);
        host.Seed(device, a, b, failed);
        var queue = host.Get<IWorkQueueService>();

        // Only a is counted: the failed task is not put on hold.
        Assert.Equal(1, (await queue.HoldTasksAsync([a.Id, failed.Id], "lead")).Value);
        Assert.Equal(2, (await queue.AssignDeviceAsync([b.Id, failed.Id, a.Id], device.Id, "lead")).Value); // a held, b available; not the failed one
        Assert.Equal(2, (await queue.SetPriorityAsync([a.Id, b.Id], 3, "lead")).Value);
        Assert.Equal(1, (await queue.SetGroupAsync([a.Id], "Aisle 4", "lead")).Value);

        // Ordered by id, grid[0] is a, shown as Assigned after the hold and the device assignment,
        // with the priority and group set above.
        var grid = (await queue.GetWorkTaskGridDataAsync()).OrderBy(g => g.Id).ToList();
        Assert.Equal(("Replenishment", "Assigned", 3, "Aisle 4", "Tablet 1", "lead"), (grid[0].Type, grid[0].Status, grid[0].Priority, grid[0].Group, grid[0].DeviceName, grid[0].UpdatedBy));
        // grid[2] is the failed task, which the assignment skipped, so it has no device name.
        Assert.Null(grid[2].DeviceName);

        Assert.Equal(1, (await queue.HoldTasksAsync([b.Id], "lead")).Value);
        Assert.Equal(1, (await queue.ReleaseTasksAsync([a.Id, b.Id], "lead")).Value); // only b was held
        // Both a and b still carry the device assigned earlier, so both count.
        Assert.Equal(2, (await queue.ClearDeviceAsync([a.Id, b.Id], "lead")).Value);
        Assert.Equal(2, (await queue.ClearGroupAsync([a.Id, b.Id], "lead")).Value);
        var rows = host.Db.WorkQueueTasks.AsNoTracking().OrderBy(t => t.Id).ToList();
        // rows[1] is b: after its release it is Available again, with its device and group
        // cleared.
        Assert.Equal((WorkQueueTaskStatus.Available, (int?)null, (string?)null), (rows[1].Status, rows[1].DeviceId, rows[1].Group));

        // the failed task stays: 2 deleted, then a Conflict saying 1 failed
        var deleted = await queue.DeleteAsync([a.Id, b.Id, failed.Id]);
        Assert.Equal(("General.Conflict", 1), (deleted.FirstError.Code, host.Db.WorkQueueTasks.Count()));
    }

    /// <summary>
    /// Each row breaks one rule, and no task is seeded.
    /// </summary>
    [Theory]
    [InlineData(new int[0], 1, "lead")]  // no task ids
    [InlineData(new[] { 1 }, 1, " ")]    // blank user
    [InlineData(new[] { 1 }, 0, "lead")] // priority below 1
    public async Task Bulk_updates_validate_ids_user_and_priority(int[] ids, int priority, string user)
    {
        using var host = new CartsHost();
        var result = await host.Get<IWorkQueueService>().SetPriorityAsync(ids, priority, user);
        Assert.Equal(ErrorType.Validation, result.FirstError.Type);
    }

    [Fact]
    public async Task Assigning_an_unknown_device_or_deleting_nothing_fails()
    {
        using var host = new CartsHost();
        var queue = host.Get<IWorkQueueService>();
        Assert.Equal(ErrorType.NotFound, (await queue.AssignDeviceAsync([1], 99, "lead")).FirstError.Type);
        // Nothing is seeded, so device 99 is reported NotFound, while deleting the missing task 1
        // comes back as a Failure.
        Assert.Equal(ErrorType.Failure, (await queue.DeleteAsync([1])).FirstError.Type);
    }
}
