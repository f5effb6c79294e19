/*
 * Tests cycle counting and its accuracy report on the database built by ItemsHost. SetUp creates a
 * user group, a user and a device, seeds 10 of item CC1 at L1 through the inventory service, and
 * builds a CycleCountService by hand from the host's services. Counts are recorded by
 * CompleteCycleCountAsync or CountByPickerAsync, listed by GetAllFirstCountsAsync, and change
 * stock only when applied. OnHand reads L1 so the tests can show when a change happens. The report
 * tests read HistoryLog rows, either written by applying a count or seeded directly.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.CycleCounts;
using CYNOTIA.Mgr.Services.CycleCounts.Enums;
using CYNOTIA.Mgr.Services.CycleCounts.Models;
using CYNOTIA.Mgr.Services.CycleCounts.Reporting;
using CYNOTIA.Mgr.Services.CycleCounts.Reporting.Models;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.UserGroups;
using CYNOTIA.Mgr.Services.UserGroups.Models;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.Users.Models;
using ErrorOr;
using Microsoft.Extensions.Logging.Abstractions;

using static CYNOTIA.Tests.Services.Items.ItemsHost;

namespace CYNOTIA.Tests.Services.Items;

/// <summary>J25 cycle counts: ICycleCountService and ICycleCountReportingService on the SQLite
/// stand-in, through EF for real (the CycleCountService pieces import Dapper but run no SQL text).
/// Needs SQL Server: GetAssignedTasksAsync and GetAvailableTasksAsync, whose task projection (item
/// aliases with their metadata quantity) translates to SQL APPLY, which SQLite refuses.
/// CycleCountService.ApplyAndCreateCycleCounts.cs (task creation through the work queue services) stays out (README).</summary>
public class CycleCountTests
{
    /// <summary>A user in a user group, a device, and item CC1 with 10 on hand at L1.</summary>
    private static async Task<(CycleCountService Counts, int UserId, int DeviceId, ItemMaster Item)> SetUp(ItemsHost host)
    {
        // The group is created first because the user needs its id.
        var groupId = (await new UserGroupService(host.Db).CreateUserGroupAsync(new AddOrUpdateUserGroup { Name = "Counters" })).Value;
        var users = new UserService(host.Db);
        var userId = (await users.CreateAsync(new AddOrUpdateUser { UserName = "cara", Passkey = "cc01", UserGroupId = groupId })).Value;
        var device = new Device { Name = "T1" };
        host.Db.Devices.Add(device);
        var item = host.Items("CC1")[0];
        // AdjustInventory's Quantity is the new on-hand figure rather than a change: the conflict
        // test sets it to 9 and OnHand then reads 9.
        Assert.False((await host.Get<IInventoryService>().AdjustInventoryAsync(new AdjustInventory { ItemId = item.Id, LocationId = host.L1.Id, Quantity = 10, UpdatedBy = "seed" })).IsError);
        // Built by hand with a NullLogger. The inventory, app settings and location services come
        // from the host, and the user service is the one created above.
        var counts = new CycleCountService(host.Db, host.Get<IInventoryService>(), users, host.Get<IAppSettingsService>(),
            host.Get<ILocationService>(), NullLogger<CycleCountService>.Instance);
        return (counts, userId, device.Id, item);
    }

    /// <summary>
    /// Builds a count for one item at one location with the given quantity.
    /// </summary>
    private static PerformCycleCountModel Count(Location at, ItemMaster item, int qty) =>
        new() { LocationId = at.Id, Counts = [new CycleCountItemCount { ItemId = item.Id, QtyCounted = qty }] };

    /// <summary>
    /// Reads the quantity at L1 only, whatever location the count used, and blocks on the async
    /// call.
    /// </summary>
    private static int OnHand(ItemsHost host, ItemMaster item) =>
        host.Get<IInventoryService>().GetInventoryQuantityAsync(host.L1.Id, item.Id, null).GetAwaiter().GetResult();

    [Fact]
    public async Task J25_count_that_finds_a_difference_is_recorded_then_applied_to_inventory()
    {
        using var host = new ItemsHost();
        var (counts, userId, deviceId, item) = await SetUp(host);
        var legacy = new List<CycleCountComplete>();

        // Counts 8 where 10 are on hand. legacy.Add collects the legacy trigger, and the second
        // callback discards the newer one.
        Assert.False((await counts.CompleteCycleCountAsync(userId, deviceId, Count(host.L1, item, 8), legacy.Add, _ => { })).IsError);
        var recorded = Assert.Single(await counts.GetAllFirstCountsAsync());
        // The recorded count keeps the original 10 next to the counted 8, and stock stays at 10
        // until the count is applied.
        Assert.Equal((10, 8, 10), (recorded.OriginalQuantity, recorded.Quantity, OnHand(host, item)));

        // Applies the count by its id, naming "lead" as the user who applied it.
        var applied = await counts.ApplyCountsAsync([recorded.Id], "lead", legacy.Add, _ => { });
        Assert.Empty(applied.Value.Conflicts);
        Assert.Equal(8, OnHand(host, item));
        // The legacy trigger reports the old and new quantity and the location's name.
        Assert.Equal((10, 8, "L1"), (legacy[0].OldQuantity, legacy[0].NewQuantity, legacy[0].Location));
        // An applied count drops out of the list of first counts.
        Assert.Empty(await counts.GetAllFirstCountsAsync());

        var report = (await new CycleCountReportingService(host.Db).GetCycleCountAccuracyAsync(new ReportCycleCountAccuracyFormData())).Value;
        // The default report lists only items whose count changed stock, and TotalAdjusted is 8 -
        // 10 = -2.
        Assert.Equal(("CC1", -2), (Assert.Single(report.Rows).ItemNumber, report.TotalAdjusted));
    }

    [Fact]
    public async Task J25_count_rules_conflicts_and_error_paths()
    {
        using var host = new ItemsHost();
        var (counts, userId, deviceId, item) = await SetUp(host);
        // No-op callbacks for the legacy trigger and the newer trigger, shared by the calls below.
        Action<CycleCountComplete> none = _ => { };
        Action<InventoryCycleCountComplete> noneNew = _ => { };

        // Stock moved after the count: the count is a conflict and stock stays where it moved to.
        await counts.CompleteCycleCountAsync(userId, deviceId, Count(host.L1, item, 8), none, noneNew);
        // Sets L1 to 9 after the count of 8 was recorded against the 10 then on hand.
        await host.Get<IInventoryService>().AdjustInventoryAsync(new AdjustInventory { ItemId = item.Id, LocationId = host.L1.Id, Quantity = 9, UpdatedBy = "pick" });
        var conflict = Assert.Single((await counts.ApplyLocationCountsAsync(host.L1.Id, "lead", none, noneNew)).Value.Conflicts);
        // The conflict reports original 10, counted 8 and current 9, and stock stays at 9.
        Assert.Equal((10, 8, 9, 9), (conflict.OriginalQuantity, conflict.CountedQuantity, conflict.CurrentQuantity, OnHand(host, item)));

        // A recount opens a task under the count; cancelling removes both, leaving stock alone.
        var countId = Assert.Single(await counts.GetAllFirstCountsAsync()).Id;
        Assert.False((await counts.RecountCountsAsync([countId], "lead")).IsError);
        // The recount task links back to the count through ParentCountId.
        Assert.Equal(countId, Assert.Single(await counts.GetAllTasksAsync()).ParentCountId);
        Assert.False((await counts.CancelCountsAsync([countId])).IsError);
        Assert.Empty(await counts.GetAllTasksAsync());
        Assert.Equal(9, OnHand(host, item));

        // A picker's count at a location without a task is recorded through a task made for it.
        Assert.False((await counts.CountByPickerAsync(new CountByPicker { LocationId = host.L2.Id, ItemId = item.Id, UserId = userId, DeviceId = deviceId, QuantityCounted = 3 })).IsError);
        var byPicker = Assert.Single(await counts.GetAllFirstCountsAsync());
        // OriginalQuantity is 0 because L2 held no stock of the item.
        Assert.Equal((host.L2.Id, 0, 3), (byPicker.LocationId, byPicker.OriginalQuantity, byPicker.Quantity));

        // Tasks: bulk creation skips locations already holding one; assigning (by id, then the
        // nearby ones) gives tasks to the device and takes them off the available ones.
        Assert.Equal(2, (await counts.BulkCreateTasksAsync(new BulkCreateCycleCountTasks { Type = BulkCreateCycleCountTasksType.Location, EntityIds = [host.L1.Id, host.L2.Id] })).Value);
        // L1 already has a task, so nothing new is created.
        Assert.Equal(0, (await counts.BulkCreateTasksAsync(new BulkCreateCycleCountTasks { Type = BulkCreateCycleCountTasksType.Location, EntityIds = [host.L1.Id] })).Value);
        // Takes the lowest task id as the first task.
        var firstTaskId = (await counts.GetAllTasksAsync()).Min(t => t.Id);
        Assert.Equal(1, (await counts.AssignTasksAsync(userId, deviceId, [firstTaskId])).Value);
        // One available task is left after the first is assigned.
        Assert.Equal(1, (await counts.GetInfoForAvailableTasksAsync(userId)).Value.TotalAvailableTasks);
        var assigned = (await counts.GetAllTasksAsync()).Single(t => t.Id == firstTaskId);
        Assert.Equal((deviceId, WorkQueueTaskStatus.Assigned), (assigned.DeviceId, assigned.Status));
        // Nearby assignment from L1 takes the remaining task, leaving none available.
        Assert.Equal(1, (await counts.QuickAssignNearbyTasksAsync(userId, deviceId, "L1")).Value);
        Assert.Equal(0, (await counts.GetInfoForAvailableTasksAsync(userId)).Value.TotalAvailableTasks);

        // A picker count at L1 fails because L1 now has a task.
        await Fails("CycleCount.LocationHasExistingTask", counts.CountByPickerAsync(new CountByPicker { LocationId = host.L1.Id, ItemId = item.Id, UserId = userId, DeviceId = deviceId }));
        // A bulk request with no type and no ids fails with the CycleCount.Validation code.
        await Fails("CycleCount.Validation", counts.BulkCreateTasksAsync(new BulkCreateCycleCountTasks()));
        await Fails(ErrorType.NotFound, counts.CompleteCycleCountAsync(userId, deviceId, new PerformCycleCountModel { LocationId = -5 }, none, noneNew));
        await Fails(ErrorType.NotFound, counts.CompleteCycleCountAsync(-1, deviceId, Count(host.L1, item, 1), none, noneNew));
        await Fails(ErrorType.NotFound, counts.ApplyCountsAsync([1], " ", none, noneNew));
        await Fails(ErrorType.Validation, counts.ApplyCountsAsync([], "lead", none, noneNew));
        // The unknown location is refused as Validation rather than NotFound.
        await Fails(ErrorType.Validation, counts.ApplyLocationCountsAsync(host.UnknownLocationId, "lead", none, noneNew));
        // After the cancel, L1 has no recorded counts left to apply, which gives NotFound.
        await Fails(ErrorType.NotFound, counts.ApplyLocationCountsAsync(host.L1.Id, "lead", none, noneNew));
        await Fails(ErrorType.NotFound, counts.SpotCountLocationVerifyAsync(userId, "NOPE"));
        // The location name is matched without regard to case, so "l2" finds L2.
        Assert.Equal("L2", (await counts.SpotCountLocationVerifyAsync(userId, "l2")).Value.LocationName);

        // A group that restricts counts by zone keeps its users to the locations of their zones.
        var zone = new Zone { Name = "Z1" };
        host.Db.Zones.Add(zone);
        await host.Db.SaveChangesAsync();
        // The user is put in zone Z1 only.
        await new UserService(host.Db).AddZonesAsync(userId, [zone.Id]);
        // SetUp created the only group, so Single finds it, and restricting by zone is switched on
        // for its users.
        host.Db.UserGroups.Single().CycleCountSettings.RestrictCountsByZone = true;
        // Moves L1 into Z1, while L2 stays outside every zone.
        host.L1.ZoneId = zone.Id;
        await host.Db.SaveChangesAsync();
        // L2 is outside the user's zones, so both verifying and counting it give Conflict.
        await Fails(ErrorType.Conflict, counts.SpotCountLocationVerifyAsync(userId, "L2"));
        await Fails(ErrorType.Conflict, counts.CompleteCycleCountAsync(userId, deviceId, Count(host.L2, item, 1), none, noneNew));
        Assert.Equal("Z1", (await counts.SpotCountLocationVerifyAsync(userId, "L1")).Value.ZoneName);
    }

    [Fact]
    public async Task J25_count_for_review_of_a_new_lot_without_an_expiration_date_is_recorded()
    {
        using var host = new ItemsHost();
        var (counts, userId, deviceId, item) = await SetUp(host);
        // Requires a lot number for the item, so the count must name a lot.
        item.RequireLotNumber = true;
        await host.Db.SaveChangesAsync();
        // NEW1 is not yet a lot in the database, and the count gives no expiration date.
        var count = new PerformCycleCountModel { LocationId = host.L1.Id, Counts = [new CycleCountItemCount { ItemId = item.Id, LotNumber = "NEW1", QtyCounted = 4 }] };

        Assert.False((await counts.CompleteCycleCountAsync(userId, deviceId, count, _ => { }, _ => { })).IsError);
        // Recording the count creates the lot row, and the count refers to it with the 4 counted.
        Assert.Contains(await counts.GetAllFirstCountsAsync(), c => c.LotId == host.Db.Lots.Single(l => l.LotNumber == "NEW1").Id && c.Quantity == 4);
    }

    [Fact]
    public async Task J25_picker_count_of_all_on_hand_records_one_count_and_keeps_the_stock()
    {
        using var host = new ItemsHost();
        var (counts, userId, deviceId, item) = await SetUp(host);

        // The picker counts 10, exactly what is on hand at L1.
        Assert.False((await counts.CountByPickerAsync(new CountByPicker { LocationId = host.L1.Id, ItemId = item.Id, UserId = userId, DeviceId = deviceId, QuantityCounted = 10 })).IsError);
        var recorded = Assert.Single(await counts.GetAllFirstCountsAsync());
        Assert.False((await counts.ApplyCountsAsync([recorded.Id], "lead", _ => { }, _ => { })).IsError);
        // Applying a count that matches leaves stock at 10.
        Assert.Equal(10, OnHand(host, item));
    }

    [Fact]
    public async Task J25_count_that_finds_a_difference_shows_in_the_accuracy_report()
    {
        using var host = new ItemsHost();
        // Creates items CC1 and CC2, which the seeded history rows name.
        host.Items("CC1", "CC2");
        var today = DateTime.UtcNow;
        // Qty1 and Qty2 hold the old and new quantity as text. CC1 goes from 10 to 8, CC2 stays at
        // 5, and the third row is of the CycleCountPerformed type.
        host.Db.HistoryLogs.AddRange(
            new HistoryLog { Type = HistoryLogRecordType.CycleCountComplete, ItemNumber = "CC1", Location1 = "L1", Qty1 = "10", Qty2 = "8", RecordDateTime = today },
            new HistoryLog { Type = HistoryLogRecordType.CycleCountComplete, ItemNumber = "CC2", Location1 = "L2", Qty1 = "5", Qty2 = "5", RecordDateTime = today },
            new HistoryLog { Type = HistoryLogRecordType.CycleCountPerformed, ItemNumber = "CC1", Location1 = "L1", Qty1 = "10", Qty2 = "8", RecordDateTime = today });
        await host.Db.SaveChangesAsync();
        var reports = new CycleCountReportingService(host.Db);

        var all = (await reports.GetCycleCountAccuracyAsync(new ReportCycleCountAccuracyFormData { AdjustmentsOnly = false })).Value;
        // Only the two CycleCountComplete rows are counted. CC2 matches, CC1 adds 8 - 10 = -2, and
        // the absolute total is 2.
        Assert.Equal((2, 2, 1, -2, 2), (all.TotalCounts, all.LocationsCounted, all.CountsMatched, all.TotalAdjusted, all.AbsoluteAdjusted));
        var adjusted = (await reports.GetCycleCountAccuracyAsync(new ReportCycleCountAccuracyFormData())).Value;
        // The default form leaves out CC2, whose count matched.
        Assert.Equal("CC1", Assert.Single(adjusted.Rows).ItemNumber);

        var rows = (await reports.GetCycleCountCompleteRowsAsync(today.AddDays(-1), null)).Value;
        // All three seeded rows fall after yesterday, with no end date given.
        Assert.Equal(3, rows.Count);
    }
}
