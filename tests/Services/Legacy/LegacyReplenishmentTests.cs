/*
 * Drives the replenishment service through one cycle on the small warehouse that Replen builds. A
 * planner proposes a need, a task is created and assigned to a user and device, picked from
 * backstock to a replenishment location, then put away at the item's pick face. Other tests check
 * refusals (validation, not found, conflict), that a failed move keeps its task, and the order in
 * which the quick and nearby assignment calls hand out tasks. Stock is read back through
 * Replen.Qty, so every check reflects saved inventory rows.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.UserGroups;
using CYNOTIA.Mgr.Services.UserGroups.Models;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.Users.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

#pragma warning disable CS0618

namespace CYNOTIA.Tests.Services.Legacy;

// J54 ILegacyReplenishmentService on SQLite in memory (LegacyHost). Everything it does is EF LINQ;
// nothing here needs SQL Server.
public class LegacyReplenishmentTests
{
    /// <summary>
    /// Per-test fixture: a pick face and a replenishment location in zone PZ, a backstock location
    /// with no zone, one item, one device and a user named after the device's last user. Dispose
    /// releases the host.
    /// </summary>
    private sealed class Replen : IDisposable
    {
        public LegacyHost Host { get; } = new();
        public ILegacyReplenishmentService Svc { get; }
        public ItemMaster Item { get; }
        public Location Pick { get; }
        public Location Back { get; }
        public Location Replen1 { get; }
        public int UserId { get; }
        public int DeviceId { get; }

        public Replen()
        {
            var db = Host.Db;
            // The same zone is the pick face's zone, the replenishment location's zone and the
            // item's ReplenishmentZone, which the Zone need calculation uses. PickSequence runs 1,
            // 2, 3 across P-01, B-01 and R-01.
            var zone = new Zone { Name = "PZ", Type = ZoneType.Pick };
            Pick = new Location { Name = "P-01", DisplayName = "P-01", LocType = LocationType.Pick, Zone = zone, PickSequence = 1 };
            Back = new Location { Name = "B-01", DisplayName = "B-01", LocType = LocationType.BackStock, PickSequence = 2 };
            Replen1 = new Location { Name = "R-01", DisplayName = "R-01", LocType = LocationType.Replenish, Zone = zone, PickSequence = 3 };
            // Pick face 10..50 with 4 on hand: the need is 50 - 4 = 46.
            Item = new ItemMaster { ItemNumber = "SKU1", IsActive = true, PickfaceMinQuantity = 10, PickfaceMaxQuantity = 50, HomeLocation = Pick, ReplenishmentZone = zone };
            var device = new Device { Name = "T1", LastUserName = "ann" };
            db.AddRange(Pick, Back, Replen1, Item, device);
            // The 100 at B-01 is the only stock away from the pick face, so the planner recommends
            // B-01 and the task's not-lot-tracked quantity is 100.
            db.AddRange(new Inventory { ItemMaster = Item, Location = Pick, Quantity = 4 }, new Inventory { ItemMaster = Item, Location = Back, Quantity = 100 });
            // Fills every non-nullable string left null on the tracked entities with an empty
            // string, so SaveChanges does not fail on columns this setup never sets; later tests
            // repeat the loop for the same reason.
            foreach (var p in db.ChangeTracker.Entries().SelectMany(e => e.Properties))
                if (p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null)
                    p.CurrentValue = string.Empty;
            db.SaveChanges();
            DeviceId = device.Id;

            var sp = Host.Provider;
            // The group and user are made through the real services, with GetAwaiter().GetResult()
            // because a constructor cannot await. The user name "ann" matches the device's
            // LastUserName.
            var groupId = ActivatorUtilities.CreateInstance<UserGroupService>(sp).CreateUserGroupAsync(new AddOrUpdateUserGroup { Name = "Replen" }).GetAwaiter().GetResult().Value;
            UserId = sp.GetRequiredService<IUserService>().CreateAsync(new AddOrUpdateUser { UserName = "ann", Passkey = "abc1", UserGroupId = groupId }).GetAwaiter().GetResult().Value;
            // The explicit InventoryService instance fills the matching constructor parameter;
            // every other parameter is resolved from the provider.
            Svc = ActivatorUtilities.CreateInstance<LegacyReplenishmentService>(sp, ActivatorUtilities.CreateInstance<InventoryService>(sp));
        }

        /// <summary>
        /// Sums all inventory rows at a location straight from the database, so a location with no
        /// rows reads 0.
        /// </summary>
        public int Qty(Location l) => Host.Db.Inventories.AsNoTracking().Where(i => i.LocationId == l.Id).Sum(i => i.Quantity);

        public void Dispose() => Host.Dispose();
    }

    [Fact]
    public async Task J54_task_found_then_picked_and_put()
    {
        using var h = new Replen();
        var svc = h.Svc;

        var proposed = Assert.Single((await svc.GenerateTasksForPlannerAsync(new LegacyGetPlannerTaskOptions { NeedCalc = ReplenInventoryNeedCalculationType.Zone })).Value);
        // The proposal's Id is the item id, and the recommended source is B-01, the only place
        // holding spare stock.
        Assert.Equal((h.Item.Id, 46, h.Back.Id), (proposed.Id, proposed.NeededQty, proposed.RecommendedLocationId));

        var taskId = (await svc.CreateTaskAsync(new LegacyReplenCreateTask { ItemId = h.Item.Id, TaskType = ReplenInventoryNeedCalculationType.Zone, LocationId = h.Back.Id, UpdatedBy = "mgr" })).Value;
        var available = Assert.Single((await svc.GetAvailableTasksAsync(h.UserId)).Value);
        Assert.Equal((taskId, 46, "B-01"), (available.Id, available.NeededQty, available.LocationName));

        Assert.Equal(1, (await svc.AssignTasksAsync(h.UserId, h.DeviceId, [taskId])).Value);
        Assert.True(await svc.IsAssignedTaskAsync(h.UserId, h.DeviceId));
        var assigned = Assert.Single((await svc.GetAssignedTasksAsync(h.UserId, h.DeviceId)).Value);
        // ReqQty is the 46 needed; QtyNotTrackedByLot is the 100 at B-01.
        Assert.Equal((taskId, 46, 100), (assigned.Id, assigned.ReqQty, assigned.QtyNotTrackedByLot));
        // The lower-case "r-01" still resolves to R-01, so the scan matches names without regard
        // to case; the returned location is the pick-to target.
        var pickTo = (await svc.InitPickLocScanAsync(new LegacyInitPickLocScanData { UserId = h.UserId, LocName = "r-01" })).Value;

        // Pick: backstock to the replenishment location; the task is gone and the host hears of it.
        var picked = new List<ReplenishmentPickComplete>();
        Assert.False((await svc.CommitTasksAsync(new LegacyCommitReplenTasksData
        {
            UserId = h.UserId, DeviceId = h.DeviceId, PickToLocationId = pickTo.Id,
            Tasks = [new LegacyCommitReplenTaskEntity { Id = taskId, LocationId = h.Back.Id, ItemId = h.Item.Id, CommitQty = 46 }]
        }, picked.Add)).IsError);
        // B-01 drops from 100 to 54 and R-01 gains 46; one pick notification names the source
        // B-01. The commit also deletes the task.
        Assert.Equal((54, 46, "B-01"), (h.Qty(h.Back), h.Qty(h.Replen1), Assert.Single(picked).Location));
        Assert.False(await h.Host.Db.ReplenishmentTasks.AnyAsync());

        // Put: the replenishment location lists its stock, then it goes to the pick face.
        var location = Assert.Single((await svc.GetReplenLocationsAsync(new LegacyGetReplenLocations { UserId = h.UserId })).Value);
        // R-01 now shows one item with 46 on hand.
        Assert.Equal(("R-01", 1, 46), (location.Name, location.ItemCount, location.Quantity));
        var put = Assert.Single((await svc.GetPutawayTasksAsync(new LegacyGetPutawayTasks { UserId = h.UserId, LocationName = "R-01" })).Value);
        Assert.Equal((46, "P-01"), (put.Qty, put.HomeLocation));
        var suggested = Assert.Single((await svc.GetAllSuggestedPutawayLocationsAsync(new LegacyGetSuggestedPutawayLocations { UserId = h.UserId, ItemId = h.Item.Id })).Value);
        Assert.Equal(("P-01", 0), (suggested.Name, suggested.Type));
        // The lower-case name is accepted here too, and the pick face reports stock that is not
        // tracked by lot.
        var putTo = (await svc.GetPutawayLocationAsync(new LegacyGetPutawayLocation { UserId = h.UserId, ItemId = h.Item.Id, LocationName = suggested.Name.ToLower() })).Value;
        Assert.True(putTo.HasQuantityNotTrackedByLot);

        var putDone = new List<ReplenishmentPutComplete>();
        Assert.False((await svc.CompletePutAsync(new LegacyCompletePutData { UserId = h.UserId, DeviceId = h.DeviceId, FromLocId = h.Replen1.Id, ToLocId = putTo.Id, ItemId = h.Item.Id, Qty = 46 }, putDone.Add)).IsError);
        // The pick face rises from 4 to 50, its maximum, and R-01 is emptied; one put notification
        // names P-01.
        Assert.Equal((50, 0, "P-01"), (h.Qty(h.Pick), h.Qty(h.Replen1), Assert.Single(putDone).Location));
    }

    [Fact]
    public async Task J54_nothing_to_replenish_and_task_rules()
    {
        using var h = new Replen();
        var svc = h.Svc;

        // A request carrying only an item id is refused as Validation before the item is looked
        // up; an unknown item id with UpdatedBy set gives NotFound.
        Assert.Equal(ErrorType.Validation, (await svc.CreateTaskAsync(new LegacyReplenCreateTask { ItemId = h.Item.Id })).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await svc.CreateTaskAsync(new LegacyReplenCreateTask { ItemId = 999, UpdatedBy = "mgr" })).FirstError.Type);
        var id = (await svc.CreateTaskAsync(new LegacyReplenCreateTask { ItemId = h.Item.Id, TaskType = ReplenInventoryNeedCalculationType.Zone, UpdatedBy = "mgr" })).Value;
        // A second request for the same item merges into the first task; the planner then proposes nothing.
        Assert.Equal(id, (await svc.CreateTaskAsync(new LegacyReplenCreateTask { ItemId = h.Item.Id, TaskType = ReplenInventoryNeedCalculationType.Zone, UpdatedBy = "mgr" })).Value);
        Assert.Empty((await svc.GenerateTasksForPlannerAsync(new LegacyGetPlannerTaskOptions { NeedCalc = ReplenInventoryNeedCalculationType.Zone })).Value);
        // An empty task list is Validation; an unknown user id is NotFound.
        Assert.Equal(ErrorType.Validation, (await svc.AssignTasksAsync(h.UserId, h.DeviceId, [])).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await svc.AssignTasksAsync(999, h.DeviceId, [id])).FirstError.Type);

        // Stock back above the minimum: nothing to replenish, and the task is dropped when listed.
        h.Host.Db.Inventories.Add(new Inventory { ItemMasterId = h.Item.Id, LocationId = h.Pick.Id, Quantity = 40 });
        await h.Host.Db.SaveChangesAsync();
        // Listing available tasks removes the stale task from the table instead of only hiding it,
        // and the task count agrees at 0.
        Assert.Empty((await svc.GetAvailableTasksAsync(h.UserId)).Value);
        Assert.False(await h.Host.Db.ReplenishmentTasks.AnyAsync());
        Assert.Equal(0, (await svc.GetInfoForAvailableTasksAsync(h.UserId)).Value.TotalAvailableTasks);
    }

    [Fact]
    public async Task J54_pick_and_put_to_a_wrong_location()
    {
        using var h = new Replen();
        var svc = h.Svc;
        var other = h.Host.Items("SKU2")[0];
        // Puts one unit with no device; each call below must be refused without moving stock.
        Task<ErrorOr<Success>> Put(int from, int to, int item) => svc.CompletePutAsync(new LegacyCompletePutData { UserId = h.UserId, FromLocId = from, ToLocId = to, ItemId = item, Qty = 1 }, _ => { });

        // A commit with no tasks that targets the pick face is refused, and so is a pick-to scan
        // of P-01; in the first test the scan of R-01 was accepted.
        Assert.Equal(ErrorType.Conflict, (await svc.CommitTasksAsync(new LegacyCommitReplenTasksData { UserId = h.UserId, DeviceId = h.DeviceId, PickToLocationId = h.Pick.Id }, _ => { })).FirstError.Type);
        Assert.Equal(ErrorType.Conflict, (await svc.InitPickLocScanAsync(new LegacyInitPickLocScanData { UserId = h.UserId, LocName = "P-01" })).FirstError.Type);
        Assert.Equal(ErrorType.Conflict, (await svc.GetPutawayTasksAsync(new LegacyGetPutawayTasks { UserId = h.UserId, LocationName = "P-01" })).FirstError.Type);
        // A put from a location to itself is a Conflict.
        Assert.Equal(ErrorType.Conflict, (await Put(h.Pick.Id, h.Pick.Id, h.Item.Id)).FirstError.Type);
        // P-01 holds SKU1 and does not take several items.
        Assert.Equal(ErrorType.Conflict, (await Put(h.Back.Id, h.Pick.Id, other.Id)).FirstError.Type);
        // An unknown location name gives NotFound rather than Conflict.
        Assert.Equal(ErrorType.NotFound, (await svc.GetPutawayLocationAsync(new LegacyGetPutawayLocation { UserId = h.UserId, LocationName = "NOPE" })).FirstError.Type);
        // After all the refusals the stock is unchanged: 4 at the pick face and 100 at backstock.
        Assert.Equal((4, 100), (h.Qty(h.Pick), h.Qty(h.Back)));
    }

    [Fact]
    public async Task J54_a_move_that_fails_is_reported_and_its_task_kept()
    {
        using var h = new Replen();
        var svc = h.Svc;
        var taskId = (await svc.CreateTaskAsync(new LegacyReplenCreateTask { ItemId = h.Item.Id, TaskType = ReplenInventoryNeedCalculationType.Zone, LocationId = h.Back.Id, UpdatedBy = "mgr" })).Value;

        // B-01 holds 100 and R-01 nothing: neither move can be made.
        var commit = await svc.CommitTasksAsync(new LegacyCommitReplenTasksData
        {
            UserId = h.UserId, DeviceId = h.DeviceId, PickToLocationId = h.Replen1.Id,
            Tasks = [new LegacyCommitReplenTaskEntity { Id = taskId, LocationId = h.Back.Id, ItemId = h.Item.Id, CommitQty = 500 }]
        }, _ => { });
        // Putting 50 from the empty R-01 fails too.
        var put = await svc.CompletePutAsync(new LegacyCompletePutData { UserId = h.UserId, DeviceId = h.DeviceId, FromLocId = h.Replen1.Id, ToLocId = h.Pick.Id, ItemId = h.Item.Id, Qty = 50 }, _ => { });

        Assert.Equal((true, true), (commit.IsError, put.IsError));
        // Both calls fail, and the task is still in the table.
        Assert.True(await h.Host.Db.ReplenishmentTasks.AnyAsync(t => t.Id == taskId));
    }

    [Fact]
    public async Task J54_quick_assign_takes_the_task_at_the_location_named_most_like_the_scan()
    {
        using var h = new Replen();
        var svc = h.Svc;
        var other = h.Host.Items("SKU2")[0];
        var atBack = (await svc.CreateTaskAsync(new LegacyReplenCreateTask { ItemId = h.Item.Id, TaskType = ReplenInventoryNeedCalculationType.Zone, LocationId = h.Back.Id, UpdatedBy = "mgr" })).Value;
        // The second task is for another item at R-01, with priority 3.
        var atReplen = (await svc.CreateTaskAsync(new LegacyReplenCreateTask { ItemId = other.Id, TaskType = ReplenInventoryNeedCalculationType.Zone, LocationId = h.Replen1.Id, Priority = 3, UpdatedBy = "mgr" })).Value;

        // "R-02" is one edit from R-01 and two from B-01; the priority task is then already taken.
        Assert.Equal(atReplen, (await svc.QuickAssignNearbyTasksAsync(h.UserId, h.DeviceId, "R-02")).Value);
        // The priority call finds nothing to assign, because its task was already taken by the
        // nearby call.
        Assert.Equal(0, (await svc.QuickAssignPriorityTasksAsync(h.UserId, h.DeviceId)).Value);
        // The second nearby call falls back to the remaining task at B-01; a third has nothing
        // left and returns NotFound.
        Assert.Equal(atBack, (await svc.QuickAssignNearbyTasksAsync(h.UserId, h.DeviceId, "R-02")).Value);
        Assert.Equal(ErrorType.NotFound, (await svc.QuickAssignNearbyTasksAsync(h.UserId, h.DeviceId, "R-02")).FirstError.Type);
    }

    [Fact]
    public async Task J54_nearby_tasks_in_the_scanned_row_go_to_the_device()
    {
        using var h = new Replen();
        // The nearby assignment method is called on the concrete type.
        var svc = (LegacyReplenishmentService)h.Svc;
        var taskId = (await svc.CreateTaskAsync(new LegacyReplenCreateTask { ItemId = h.Item.Id, TaskType = ReplenInventoryNeedCalculationType.Zone, LocationId = h.Back.Id, UpdatedBy = "mgr" })).Value;

        // The lower-case scan of P-01 finds the task at B-01; neither location sets Row. The
        // result is the number of tasks assigned, here 1.
        Assert.Equal(1, (await svc.AssignNearbyReplenishmentTasksAsync(h.DeviceId, h.UserId, "p-01")).Value);
        // The assigned task now carries the scanning device's id.
        Assert.Equal((int?)h.DeviceId, (await h.Host.Db.ReplenishmentTasks.AsNoTracking().SingleAsync(t => t.Id == taskId)).DeviceId);
        Assert.Equal(ErrorType.NotFound, (await svc.AssignNearbyReplenishmentTasksAsync(h.DeviceId, h.UserId, "NOPE")).FirstError.Type);
    }

    [Fact]
    public async Task J54_nearby_tasks_outside_the_scanned_row_are_the_nearest_ones()
    {
        using var h = new Replen();
        var svc = (LegacyReplenishmentService)h.Svc;
        var db = h.Host.Db;
        // The scan is at pick sequence 50 in row 1; the tasks wait in row 2, six behind it and six ahead.
        int[] seqs = [44, 45, 46, 47, 48, 49, 52, 53, 54, 55, 56, 57];
        // The twelve task locations sit in row 2; O-50, the scan point, is the only location in
        // row 1.
        var locs = seqs.Select(s => new Location { Name = $"T-{s}", DisplayName = $"T-{s}", Row = 2, PickSequence = s }).ToList();
        db.AddRange([.. locs, new Location { Name = "O-50", DisplayName = "O-50", Row = 1, PickSequence = 50 }]);
        foreach (var p in db.ChangeTracker.Entries().SelectMany(e => e.Properties))
            if (p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null)
                p.CurrentValue = string.Empty;
        db.SaveChanges();
        // One item per location, so each task below is for its own item at its own location.
        var items = h.Host.Items(seqs.Select(s => $"I{s}").ToArray());
        for (var i = 0; i < seqs.Length; i++)
            await svc.CreateTaskAsync(new LegacyReplenCreateTask { ItemId = items[i].Id, TaskType = ReplenInventoryNeedCalculationType.Zone, LocationId = locs[i].Id, UpdatedBy = "mgr" });
        // Pick sequences of the tasks that hold a device, sorted, so each assertion compares a
        // fixed order.
        int[] Assigned() => db.ReplenishmentTasks.AsNoTracking().Where(t => t.DeviceId != null).Select(t => t.Location!.PickSequence).OrderBy(s => s).ToArray();

        // 49 is one step behind and 52 two ahead: the five nearest behind go first, then the five nearest ahead.
        Assert.Equal(5, (await svc.AssignNearbyReplenishmentTasksAsync(h.DeviceId, h.UserId, "O-50")).Value);
        // Each call assigns at most five and skips tasks already taken. The first call takes 45 to
        // 49 behind the scan and the second takes 52 to 56 ahead, leaving 44 and 57, the farthest
        // on each side, unassigned.
        Assert.Equal([45, 46, 47, 48, 49], Assigned());
        Assert.Equal(5, (await svc.AssignNearbyReplenishmentTasksAsync(h.DeviceId, h.UserId, "O-50")).Value);
        Assert.Equal([45, 46, 47, 48, 49, 52, 53, 54, 55, 56], Assigned());
    }

    [Fact]
    public async Task J54_home_location_need_counts_only_stock_in_the_items_own_home()
    {
        using var h = new Replen();
        var db = h.Host.Db;
        // SKU2's home P-02 holds 30 of SKU1: SKU1 still has only the 4 in its own home P-01.
        var pick2 = new Location { Name = "P-02", DisplayName = "P-02", LocType = LocationType.Pick, PickSequence = 4 };
        db.AddRange(pick2, new ItemMaster { ItemNumber = "SKU2", ItemDescription = "", IsActive = true, PickfaceMinQuantity = 10, PickfaceMaxQuantity = 50, HomeLocation = pick2 },
            new Inventory { ItemMasterId = h.Item.Id, Location = pick2, Quantity = 30 });
        foreach (var p in db.ChangeTracker.Entries().SelectMany(e => e.Properties))
            if (p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null)
                p.CurrentValue = string.Empty;
        db.SaveChanges();

        // HomeLocation need counts only stock in the item's own home, so SKU1's 30 at P-02 is
        // ignored.
        var proposed = (await h.Svc.GenerateTasksForPlannerAsync(new LegacyGetPlannerTaskOptions { NeedCalc = ReplenInventoryNeedCalculationType.HomeLocation })).Value;
        var sku1 = Assert.Single(proposed, p => p.Id == h.Item.Id);
        // Available is the 4 at P-01, and the need is 50 - 4 = 46, the same as under the Zone
        // calculation.
        Assert.Equal((4, 46), (sku1.AvailableQty, sku1.NeededQty));
    }

    [Fact]
    public async Task J54_suggested_locations_for_an_item_leave_out_the_unknown_location()
    {
        using var h = new Replen();
        // Three units of SKU1 are placed at the location service's unknown location.
        var unknownId = await h.Host.Provider.GetRequiredService<ILegacyLocationService>().GetUnknownLocationIdAsync();
        h.Host.Db.Inventories.Add(new Inventory { ItemMasterId = h.Item.Id, LocationId = unknownId, Quantity = 3 });
        await h.Host.Db.SaveChangesAsync();

        // The suggestion method is called on the concrete type. P-01 is suggested, but the unknown
        // location is left out even though it now holds stock of the item.
        var suggested = (await ((LegacyReplenishmentService)h.Svc).GetSuggestedFromLocationsForItemId(new LegacyGetSuggestedPutawayLocations { UserId = h.UserId, ItemId = h.Item.Id })).Value;
        Assert.Contains(suggested, l => l.Id == h.Pick.Id);
        Assert.DoesNotContain(suggested, l => l.Id == unknownId);
    }
}
