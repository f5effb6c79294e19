/*
 * Runs the replenishment service end to end against an in-memory database. Each test builds its
 * own Host, which seeds one facility with a pick zone and a backstock zone, three locations, one
 * item with stock at two of them, and a container holding the service and its dependencies. Tests
 * call the service through the Host, read its ErrorOr results, and check stock by summing
 * inventory rows per location with Host.Qty. The first test follows one task from the planner's
 * proposal through creation, assignment, pick commit and the put to the pick face. The other tests
 * cover error codes, request merging, assignment lookups, putaway suggestions and the
 * home-location need.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.PickTicketLines;
using CYNOTIA.Mgr.Services.Replenishment;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using CYNOTIA.Mgr.Services.UserGroups;
using CYNOTIA.Mgr.Services.UserGroups.Models;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.Users.Models;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Inbound;

// J28 IReplenishmentService on SQLite in memory (TestDb), built from a ServiceCollection as a caller builds it.
// Everything here is EF LINQ; nothing in ReplenishmentService needs SQL Server.
public class ReplenishmentTests
{
    /// <summary>
    /// Owns the database context and service provider for one test. Dispose releases the provider
    /// before the context that the provider holds as a singleton.
    /// </summary>
    private sealed class Host : IDisposable
    {
        /// <summary>
        /// One context per Host, registered as a singleton below, so the resolved services and the
        /// test's own queries share the same context and change tracker.
        /// </summary>
        public ManagerContext Db { get; } = TestDb.Create();
        public ServiceProvider Sp { get; }
        /// <summary>
        /// Resolved from the root provider on each access rather than stored when the Host is
        /// built.
        /// </summary>
        public IReplenishmentService Replen => Sp.GetRequiredService<IReplenishmentService>();
        public ItemMaster Item { get; }
        public Location Pick { get; }
        public Location Back { get; }
        public Location Replen1 { get; }
        public int UserId { get; }
        public int DeviceId { get; }

        public Host()
        {
            // Turns on inventory tracking and sets Zone as the need calculation. The planner tests
            // also pass Zone explicitly in their options.
            var settings = new AppSettings { TrackInventory = true, ReplenInventoryNeedCalculationType = ReplenInventoryNeedCalculationType.Zone };
            Db.AppSettings.Add(settings);
            var facility = new Facility { Name = "F1" };
            var pickZone = new Zone { Name = "PZ", Type = ZoneType.Pick, Facility = facility };
            var backZone = new Zone { Name = "BZ", Type = ZoneType.Backstock, Facility = facility };
            // PickSequence puts P-01, B-01 and R-01 in the order 1, 2, 3.
            Pick = new Location { Name = "P-01", DisplayName = "P-01", LocType = LocationType.Pick, Zone = pickZone, Facility = facility, PickSequence = 1 };
            Back = new Location { Name = "B-01", DisplayName = "B-01", LocType = LocationType.BackStock, Zone = backZone, Facility = facility, PickSequence = 2 };
            // R-01 is the only Replenish-type location, so it is the one destination a pick commit
            // accepts. The pick-and-put rules test shows P-01 rejected with
            // LocationNotReplenishType.
            Replen1 = new Location { Name = "R-01", DisplayName = "R-01", LocType = LocationType.Replenish, Zone = pickZone, Facility = facility, PickSequence = 3 };
            // Pick face 10..50 with 4 on hand: below its minimum, so the need is 50 - 4 = 46.
            Item = new ItemMaster { ItemNumber = "SKU1", IsActive = true, PickfaceMinQuantity = 10, PickfaceMaxQuantity = 50, HomeLocation = Pick, ReplenishmentZone = pickZone };
            var device = new Device { Name = "T1" };
            // The zones and the facility are not added here. They are reached through the
            // navigation properties of the locations and are saved with them.
            Db.AddRange(Pick, Back, Replen1, Item, device);
            // Puts 4 units on the pick face and 100 in backstock. These become the proposal's
            // AvailableQuantity of 4 and BackstockQuantity of 100.
            Db.AddRange(new Inventory { ItemMaster = Item, Location = Pick, Quantity = 4 }, new Inventory { ItemMaster = Item, Location = Back, Quantity = 100 });
            // Sets every null string property that the model marks non-nullable to an empty string
            // on all tracked entries before saving. Without this, fields the seed leaves unset
            // would break the database's not-null constraints.
            foreach (var p in Db.ChangeTracker.Entries().SelectMany(e => e.Properties))
                if (p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null)
                    p.CurrentValue = string.Empty;
            Db.SaveChanges();
            // The Id is read only after SaveChanges, once the database has assigned it.
            DeviceId = device.Id;

            var services = new ServiceCollection();
            // Registers Mediator with scoped lifetime, the same lifetime as the services added
            // below.
            services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
            Sp = services
                .AddLogging()
                .AddSingleton(Db)
                .AddScoped<IAppSettingsService, AppSettingsService>()
                .AddScoped<IUserService, UserService>()
                .AddScoped<IUserGroupService, UserGroupService>()
                .AddScoped<ILocationService, LocationService>()
                .AddScoped<IInventoryService, InventoryService>()
                .AddScoped<IResolveBomService, ResolveBomService>()
                .AddScoped<IItemBomService, ItemBomService>()
                .AddScoped<IBundleExpansionService, BundleExpansionService>()
                .AddScoped<IOrderLineCapacityService, OrderLineCapacityService>()
                .AddScoped<IPickTicketLineService, PickTicketLineService>()
                .AddScoped<IReplenishmentService, ReplenishmentService>()
                .BuildServiceProvider();
            // Creates the group and the user through their services. The constructor cannot await,
            // so each call is blocked on with GetAwaiter().GetResult(), and the user needs the
            // group's id from the first call.
            var groupId = Sp.GetRequiredService<IUserGroupService>().CreateUserGroupAsync(new AddOrUpdateUserGroup { Name = "Replen" }).GetAwaiter().GetResult().Value;
            UserId = Sp.GetRequiredService<IUserService>().CreateAsync(new AddOrUpdateUser { UserName = "ann", Passkey = "abc1", UserGroupId = groupId }).GetAwaiter().GetResult().Value;
        }

        /// <summary>
        /// Sums every inventory row at the location, whatever the item, and uses AsNoTracking so
        /// the total reflects what the service saved.
        /// </summary>
        public int Qty(Location l) => Db.Inventories.AsNoTracking().Where(i => i.LocationId == l.Id).Sum(i => i.Quantity);

        public void Dispose()
        {
            Sp.Dispose();
            Db.Dispose();
        }
    }

    /// <summary>
    /// Reduces a failed result to the type of its first error, for assertions that check the kind
    /// of failure but not its code.
    /// </summary>
    private static ErrorType Err<T>(ErrorOr<T> r) => r.FirstError.Type;

    [Fact]
    public async Task J28_task_found_for_location_below_minimum_then_picked_and_put()
    {
        using var h = new Host();
        var svc = h.Replen;

        // With Zone calculation the planner proposes exactly one entry. Its Id is the item id, not
        // a task id.
        var proposed = Assert.Single((await svc.GenerateTasksForPlannerAsync(new GetPlannerTaskOptions { NeedCalc = ReplenInventoryNeedCalculationType.Zone })).Value);
        // The pick face runs from 10 to 50 and holds 4, so the need is 50 - 4 = 46. B-01 is
        // recommended because it is the only location with backstock.
        Assert.Equal((h.Item.Id, 46, 4, 100, h.Back.Id), (proposed.Id, proposed.NeededQuantity, proposed.AvailableQuantity, proposed.BackstockQuantity, proposed.RecommendedLocationId));

        // Creates the task with B-01 as its source location, the location the planner recommended.
        var taskId = (await svc.CreateTaskAsync(new ReplenCreateTask { ItemId = h.Item.Id, TaskType = ReplenInventoryNeedCalculationType.Zone, LocationId = h.Back.Id, UpdatedBy = "mgr" })).Value;
        var available = Assert.Single((await svc.GetAvailableTasksAsync(h.UserId)).Value);
        // The available task carries the same need of 46 and names its source location, B-01.
        Assert.Equal((taskId, 46, "B-01"), (available.Id, available.NeededQuantity, available.LocationName));
        Assert.Equal(1, (await svc.GetInfoForAvailableTasksAsync(h.UserId)).Value.TotalLocationAssignedTasks);

        // The returned value is the number of tasks assigned to the user and device.
        Assert.Equal(1, (await svc.AssignTasksAsync(h.UserId, h.DeviceId, [taskId])).Value);
        Assert.True(await svc.IsAssignedTaskAsync(h.UserId, h.DeviceId));
        // The scan finds the location by name without regard to case, so "r-01" returns R-01.
        Assert.Equal("R-01", (await svc.InitPickLocationScanAsync(new InitPickLocationScanData { UserId = h.UserId, LocationName = "r-01" })).Value.Name);

        // Pick: backstock to the replenishment location; the task is done and the host trigger fires.
        var picked = new List<InventoryReplenishmentPickComplete>();
        // EntryId is chosen by the caller and echoed back in the result, so each outcome can be
        // matched to the entry that produced it.
        var entry = Guid.NewGuid();
        // picked.Add is the callback that receives each pick-complete trigger, which the test
        // collects to check.
        var commit = (await svc.CommitTasksAsync(new CommitReplenTasksData
        {
            UserId = h.UserId, DeviceId = h.DeviceId, PickToLocationId = h.Replen1.Id,
            Tasks = [new CommitReplenTaskEntity { EntryId = entry, Id = taskId, LocationId = h.Back.Id, ItemId = h.Item.Id, CommitQuantity = 46 }]
        }, picked.Add)).Value;
        // A successful entry's Outcome holds the task id.
        Assert.Equal((entry, taskId), (Assert.Single(commit).EntryId, commit[0].Outcome.Value));
        // B-01 drops from 100 to 100 - 46 = 54, R-01 gains 46, and the trigger reports B-01 as the
        // location picked from.
        Assert.Equal((54, 46, "B-01"), (h.Qty(h.Back), h.Qty(h.Replen1), Assert.Single(picked).LocationName));
        // Completing the pick deletes the task row rather than keeping it with a new status.
        Assert.False(await h.Db.ReplenishmentTasks.AnyAsync());

        // Put: the replenishment location lists its stock, then it goes to the pick face.
        var location = Assert.Single((await svc.GetReplenLocationsAsync(new GetReplenLocations { UserId = h.UserId })).Value);
        // R-01 holds one distinct item, 46 units in total.
        Assert.Equal(("R-01", 1, 46), (location.Name, location.ItemCount, location.Quantity));
        var put = Assert.Single((await svc.GetPutawayTasksAsync(new GetPutawayTasks { UserId = h.UserId, LocationName = "R-01" })).Value);
        // The putaway task points at the item's home location P-01, with the same 46 still needed
        // there.
        Assert.Equal((46, 46, "P-01"), (put.Quantity, put.NeededQuantity, put.HomeLocation));
        Assert.Equal(46, Assert.Single((await svc.GetReplenInventoryAsync(new GetReplenInventory { LocationName = "R-01" })).Value).Quantity);

        var putDone = new List<InventoryReplenishmentPutComplete>();
        // Moves the 46 units from R-01 to the pick face. putDone collects the put-complete
        // trigger.
        Assert.False((await svc.CompletePutAsync(new CompletePutData { UserId = h.UserId, DeviceId = h.DeviceId, FromLocationId = h.Replen1.Id, ToLocationId = h.Pick.Id, ItemId = h.Item.Id, Quantity = 46 }, putDone.Add)).IsError);
        // The pick face reaches 4 + 46 = 50, its maximum, and R-01 is emptied.
        Assert.Equal((50, 0, "P-01"), (h.Qty(h.Pick), h.Qty(h.Replen1), Assert.Single(putDone).LocationName));
    }

    [Fact]
    public async Task J28_planner_and_task_rules()
    {
        using var h = new Host();
        var svc = h.Replen;

        // The Area calculation type is rejected outright with its own error code.
        Assert.Equal("Replenishment.AreaCalcTypeUnsupported", (await svc.GenerateTasksForPlannerAsync(new GetPlannerTaskOptions { NeedCalc = ReplenInventoryNeedCalculationType.Area })).FirstError.Code);
        // Pick zone 999 contains no items, so the planner has nothing to consider.
        Assert.Equal("Replenishment.NoEligibleItems", (await svc.GenerateTasksForPlannerAsync(new GetPlannerTaskOptions { NeedCalc = ReplenInventoryNeedCalculationType.Zone, PickZoneIds = [999] })).FirstError.Code);

        // The only input missing here is UpdatedBy, which is enough for a Validation error.
        Assert.Equal(ErrorType.Validation, Err(await svc.CreateTaskAsync(new ReplenCreateTask { ItemId = h.Item.Id })));
        Assert.Equal(ErrorType.NotFound, Err(await svc.CreateTaskAsync(new ReplenCreateTask { ItemId = 999, UpdatedBy = "mgr" })));
        // A location id that does not exist is NotFound.
        Assert.Equal(ErrorType.NotFound, Err(await svc.CreateTaskAsync(new ReplenCreateTask { ItemId = h.Item.Id, LocationId = 999, UpdatedBy = "mgr" })));
        // The unknown location does exist, so using it as a source gives Conflict rather than
        // NotFound.
        var unknownId = await h.Sp.GetRequiredService<ILocationService>().GetUnknownLocationIdAsync();
        Assert.Equal(ErrorType.Conflict, Err(await svc.CreateTaskAsync(new ReplenCreateTask { ItemId = h.Item.Id, LocationId = unknownId, UpdatedBy = "mgr" })));

        // A second request for the same item merges into the first task; the planner then has nothing new.
        var id = (await svc.CreateTaskAsync(new ReplenCreateTask { ItemId = h.Item.Id, TaskType = ReplenInventoryNeedCalculationType.Zone, UpdatedBy = "mgr" })).Value;
        // A second request for an item that already has a task returns the same id, even with a
        // different Priority.
        Assert.Equal(id, (await svc.CreateTaskAsync(new ReplenCreateTask { ItemId = h.Item.Id, TaskType = ReplenInventoryNeedCalculationType.Zone, UpdatedBy = "mgr", Priority = 3 })).Value);
        // The merge increments RequestCount on the single task row to 2.
        Assert.Equal(2, (await h.Db.ReplenishmentTasks.AsNoTracking().SingleAsync()).RequestCount);
        Assert.Equal("Replenishment.AllTasksAlreadyScheduled", (await svc.GenerateTasksForPlannerAsync(new GetPlannerTaskOptions { NeedCalc = ReplenInventoryNeedCalculationType.Zone })).FirstError.Code);

        // An empty id list is rejected before the user is looked up.
        Assert.Equal("Replenishment.TaskIdsRequired", (await svc.AssignTasksAsync(h.UserId, h.DeviceId, [])).FirstError.Code);
        Assert.Equal("Replenishment.UserNotFound", (await svc.AssignTasksAsync(999, h.DeviceId, [id])).FirstError.Code);
        // Returns the number of tasks whose location changed, here 1.
        Assert.Equal(1, (await svc.ChangeAssignedLocationAsync([id], h.Back.Id, "mgr")).Value);
        // Moving a task to the unknown location is a Conflict, as it is in CreateTaskAsync.
        Assert.Equal(ErrorType.Conflict, Err(await svc.ChangeAssignedLocationAsync([id], unknownId, "mgr")));

        // Stock back above the minimum: the task is no longer needed and is dropped when listed.
        h.Db.Inventories.Add(new Inventory { ItemMasterId = h.Item.Id, LocationId = h.Pick.Id, Quantity = 40 });
        await h.Db.SaveChangesAsync();
        Assert.Empty((await svc.GetAvailableTasksAsync(h.UserId)).Value);
        // The dropped task is deleted from the table, not only left out of the list.
        Assert.False(await h.Db.ReplenishmentTasks.AnyAsync());
    }

    [Fact]
    public async Task J28_pick_and_put_rules()
    {
        using var h = new Host();
        var svc = h.Replen;
        // The task is created without a TaskType and is never assigned, so no device holds it.
        var taskId = (await svc.CreateTaskAsync(new ReplenCreateTask { ItemId = h.Item.Id, LocationId = h.Back.Id, UpdatedBy = "mgr" })).Value;

        // Builds a commit of 5 units from B-01 that varies only the destination and the task id.
        CommitReplenTasksData Commit(int pickTo, int task) => new()
        {
            UserId = h.UserId, DeviceId = h.DeviceId, PickToLocationId = pickTo,
            Tasks = [new CommitReplenTaskEntity { Id = task, LocationId = h.Back.Id, ItemId = h.Item.Id, CommitQuantity = 5 }]
        };
        // A destination that is not Replenish-type fails the whole request with a top-level error,
        // before any entry is tried.
        Assert.Equal("Replenishment.LocationNotReplenishType", (await svc.CommitTasksAsync(Commit(h.Pick.Id, taskId), _ => { })).FirstError.Code);
        // Per-entry outcomes: a task not held by this device, a task that no longer exists.
        Assert.Equal("Replenishment.TaskReassigned", (await svc.CommitTasksAsync(Commit(h.Replen1.Id, taskId), _ => { })).Value[0].Outcome.FirstError.Code);
        // Task 999 does not exist, so its entry's outcome fails while the request as a whole
        // succeeds.
        Assert.Equal("Replenishment.TaskNoLongerAvailable", (await svc.CommitTasksAsync(Commit(h.Replen1.Id, 999), _ => { })).Value[0].Outcome.FirstError.Code);
        // None of the failed commits moved stock: B-01 still holds 100.
        Assert.Equal(100, h.Qty(h.Back));

        // A put whose source and destination are the same location is refused.
        Assert.Equal("Replenishment.CannotReplenLocationToItself", (await svc.CompletePutAsync(new CompletePutData { UserId = h.UserId, FromLocationId = h.Pick.Id, ToLocationId = h.Pick.Id, ItemId = h.Item.Id, Quantity = 1 }, _ => { })).FirstError.Code);
        // An unknown item fails the put with ItemNotFound.
        Assert.Equal("Replenishment.ItemNotFound", (await svc.CompletePutAsync(new CompletePutData { UserId = h.UserId, FromLocationId = h.Back.Id, ToLocationId = h.Pick.Id, ItemId = 999, Quantity = 1 }, _ => { })).FirstError.Code);
        // The putaway listing only accepts Replenish-type locations, and P-01 is a Pick location.
        Assert.Equal("Replenishment.LocationNotReplenishType", (await svc.GetPutawayTasksAsync(new GetPutawayTasks { UserId = h.UserId, LocationName = "P-01" })).FirstError.Code);
        Assert.Equal("Replenishment.LocationNotFound", (await svc.InitPickLocationScanAsync(new InitPickLocationScanData { UserId = h.UserId, LocationName = "NOPE" })).FirstError.Code);
        // A lot scan that is only whitespace is a Validation error.
        Assert.Equal(ErrorType.Validation, Err(await svc.LotVerifyScanAsync(" ")));
        // An unknown lot number gives a false result rather than an error.
        Assert.False((await svc.LotVerifyScanAsync("LOT-X")).Value);
    }

    [Fact]
    public async Task J28_assignment_and_putaway_lookups()
    {
        using var h = new Host();
        var svc = h.Replen;
        // Priority 2 is set so that the quick priority assignment below picks this task.
        var urgent = (await svc.CreateTaskAsync(new ReplenCreateTask { ItemId = h.Item.Id, TaskType = ReplenInventoryNeedCalculationType.Zone, LocationId = h.Back.Id, Priority = 2, UpdatedBy = "mgr" })).Value;

        // Quick priority assignment returns the number of tasks it gave to the device, here 1.
        Assert.Equal(1, (await svc.QuickAssignPriorityTasksAsync(h.UserId, h.DeviceId)).Value);
        var assigned = Assert.Single((await svc.GetAssignedTasksAsync(h.UserId, h.DeviceId)).Value);
        // ReqQuantity is the pick face need of 46, and LocationQuantity is the 100 units held at
        // B-01.
        Assert.Equal((urgent, 46, 100), (assigned.Id, assigned.ReqQuantity, assigned.LocationQuantity));
        // Listing releases tasks not yet in process back to the queue.
        Assert.False(await svc.IsAssignedTaskAsync(h.UserId, h.DeviceId));
        // Once released, the task can be taken again by nearby assignment from B-01.
        Assert.Equal(1, (await svc.QuickAssignNearbyTasksAsync(h.UserId, h.DeviceId, "B-01")).Value);

        var suggested = (await svc.GetAllSuggestedPutawayLocationsAsync(new GetSuggestedPutawayLocations { UserId = h.UserId, ItemId = h.Item.Id })).Value.ToList();
        // The full suggestion list includes the pick face with its 4 units.
        Assert.Contains(suggested, l => l.Name == "P-01" && l.Quantity == 4);
        // The short list holds the two locations that stock the item. Order() sorts the names so
        // the check does not depend on the order returned.
        Assert.Equal(["B-01", "P-01"], (await svc.GetSuggestedPutawayLocationsAsync(new GetSuggestedPutawayLocations { UserId = h.UserId, ItemId = h.Item.Id })).Value.Select(l => l.Name).Order());
        Assert.Equal("P-01", (await svc.GetPutawayLocationAsync(new GetPutawayLocation { UserId = h.UserId, LocationName = "P-01" })).Value.Name);
        // For SKU1 only the backstock location B-01 is listed.
        Assert.Equal("B-01", Assert.Single((await svc.GetLocationOverrideInventoryAsync(new GetLocationOverrideInventoryData { UserId = h.UserId, ItemNumber = "SKU1" })).Value).LocationName);
        // Proximity selection needs an origin location, and one that does not exist gives
        // OriginLocationNotFound.
        Assert.Equal("Replenishment.OriginLocationNotFound", (await svc.GetEmptyPutawayLocationsAsync(new GetEmptyPutawayLocations { UserId = h.UserId, SelectionType = CYNOTIA.Mgr.Services.Replenishment.Enums.ReplenPutawayEmptyLocationSelectionType.Proximity, OriginLocation = "NOPE" })).FirstError.Code);
        Assert.Empty((await svc.GetEmptyPutawayLocationsAsync(new GetEmptyPutawayLocations { UserId = h.UserId, ItemId = h.Item.Id })).Value);
        // zone mode needs no home location
        h.Item.HomeLocation = null;
        // Clears the item's home location in the shared context before asking for Zone-based empty
        // locations.
        await h.Db.SaveChangesAsync();
        // Zone selection still returns a successful, empty result when the item has no home
        // location.
        Assert.Empty((await svc.GetEmptyPutawayLocationsAsync(new GetEmptyPutawayLocations { UserId = h.UserId, ItemId = h.Item.Id, SelectionType = CYNOTIA.Mgr.Services.Replenishment.Enums.ReplenPutawayEmptyLocationSelectionType.Zone })).Value);
    }

    [Fact]
    public async Task J28_putaway_suggestions_leave_out_the_unknown_location()
    {
        using var h = new Host();
        var svc = h.Replen;
        // Looks up the unknown location's id through the location service, the same way the
        // planner rules test does.
        var unknownId = await h.Sp.GetRequiredService<ILocationService>().GetUnknownLocationIdAsync();
        // Three units of the item at the unknown location, which is a location that holds the
        // item.
        h.Db.Inventories.Add(new Inventory { ItemMasterId = h.Item.Id, LocationId = unknownId, Quantity = 3 });
        await h.Db.SaveChangesAsync();

        var request = new GetSuggestedPutawayLocations { UserId = h.UserId, ItemId = h.Item.Id };
        // Both suggestion calls take the same request and must leave out the unknown location's
        // id.
        Assert.DoesNotContain((await svc.GetAllSuggestedPutawayLocationsAsync(request)).Value, l => l.Id == unknownId);
        Assert.DoesNotContain((await svc.GetSuggestedPutawayLocationsAsync(request)).Value, l => l.Id == unknownId);
    }

    [Fact]
    public async Task J28_home_location_need_counts_only_stock_in_the_items_own_home()
    {
        using var h = new Host();
        var svc = h.Replen;
        // SKU2's home P-02 holds 30 of SKU1: SKU1 still has only the 4 in its own home P-01.
        var pick2 = new Location { Name = "P-02", DisplayName = "P-02", LocType = LocationType.Pick, PickSequence = 4 };
        var item2 = new ItemMaster { ItemNumber = "SKU2", ItemDescription = "", IsActive = true, PickfaceMinQuantity = 10, PickfaceMaxQuantity = 50, HomeLocation = pick2 };
        // Puts 30 units of SKU1 at P-02, which is the home location of SKU2 and not of SKU1.
        h.Db.AddRange(pick2, item2, new Inventory { ItemMasterId = h.Item.Id, Location = pick2, Quantity = 30 });
        // Sets null non-nullable strings to empty, as in Host, before saving the new rows.
        foreach (var p in h.Db.ChangeTracker.Entries().SelectMany(e => e.Properties))
            if (p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null)
                p.CurrentValue = string.Empty;
        await h.Db.SaveChangesAsync();

        // Uses the HomeLocation calculation, so the need is worked out from stock at the item's
        // own home location.
        var taskId = (await svc.CreateTaskAsync(new ReplenCreateTask { ItemId = h.Item.Id, TaskType = ReplenInventoryNeedCalculationType.HomeLocation, LocationId = h.Back.Id, UpdatedBy = "mgr" })).Value;
        // Creates a task for SKU2 as well, and its result is not checked.
        await svc.CreateTaskAsync(new ReplenCreateTask { ItemId = item2.Id, TaskType = ReplenInventoryNeedCalculationType.HomeLocation, LocationId = h.Back.Id, UpdatedBy = "mgr" });
        // The list may contain SKU2's task too, so SKU1's task is picked out by its id.
        var sku1 = Assert.Single((await svc.GetAvailableTasksAsync(h.UserId)).Value, t => t.Id == taskId);
        // 50 - 4 = 46. Counting the 30 units at P-02 as well would give 50 - 34 = 16.
        Assert.Equal(46, sku1.NeededQuantity);
    }
}
