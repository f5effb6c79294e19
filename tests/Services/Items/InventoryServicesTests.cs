/*
 * Tests the inventory services against a fresh ItemsHost per test, checking quantities and history
 * logs stored in host.Db after add, adjust, move, bulk move, import and delete calls. The Add and
 * Move helpers build request objects with a fixed UpdatedBy, and Quantities reads one item's
 * stored quantities in location-id order. The management tests collect the host messages passed to
 * the put and move callbacks and count them. The reporting tests seed inventory rows and history
 * logs straight into the context, then check the summary, aging and movement reports built from
 * them. Several tests clear the change tracker before reading results back.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.Inventories.Reporting;
using CYNOTIA.Mgr.Services.Inventories.Reporting.Models;
using CYNOTIA.Mgr.Services.InventoryManagement;
using CYNOTIA.Mgr.Services.InventoryManagement.Models;
using CYNOTIA.Mgr.Services.UserGroups;
using CYNOTIA.Mgr.Services.UserGroups.Models;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.Users.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

using static CYNOTIA.Tests.Services.Items.ItemsHost;

namespace CYNOTIA.Tests.Services.Items;

/// <summary>J23 inventory and inventory management, J24 inventory reports. The inventory lookups of
/// IInventoryManagementService project alias quantities through SQL APPLY, which SQL Server has and
/// SQLite does not: only their not-found paths run here.</summary>
public class InventoryServicesTests
{
    /// <summary>
    /// Reads with AsNoTracking and orders by LocationId, so the result is a plain array that tests
    /// compare element by element. The expected arrays list L1's quantity before L2's, which relies
    /// on L1 having the smaller id.
    /// </summary>
    private static async Task<int[]> Quantities(ItemsHost host, int itemId) =>
        await host.Db.Inventories.AsNoTracking().Where(i => i.ItemMasterId == itemId).OrderBy(i => i.LocationId).Select(i => i.Quantity).ToArrayAsync();

    /// <summary>
    /// A null lot means the request carries no lot number; the lot tests pass one explicitly for
    /// items that require it.
    /// </summary>
    private static AddOrUpdateInventory Add(int item, int location, int quantity, string? lot = null) =>
        new() { ItemId = item, LocationId = location, Quantity = quantity, LotNumber = lot, UpdatedBy = "ann" };
    private static MoveInventory Move(int item, int from, int to, int quantity, string? lot = null) =>
        new() { ItemId = item, SrcLocId = from, DstLocId = to, Quantity = quantity, LotNumber = lot, UpdatedBy = "ann" };

    [Fact]
    public async Task J23_add_adjust_move_and_remove_stock()
    {
        using var host = new ItemsHost();
        var (item, l1, l2) = (host.Items("STOCK")[0].Id, host.L1.Id, host.L2.Id);
        var inventory = host.Get<IInventoryService>();

        Assert.False((await inventory.AddInventoryAsync(Add(item, l1, 10))).IsError);
        Assert.False((await inventory.AddInventoryAsync(Add(item, l1, 2))).IsError);
        // Two adds of 10 and 2 at the same location with no lot accumulate into 12 rather than
        // replacing the quantity.
        Assert.Equal(12, await inventory.GetInventoryQuantityAsync(l1, item, null));
        // The adjust sets the quantity rather than adding to it. The next assertion bears this
        // out: 12 adjusted to 9, then 4 moved to L2, leaves 5 at L1 and 4 at L2.
        Assert.False((await inventory.AdjustInventoryAsync(new AdjustInventory { ItemId = item, LocationId = l1, Quantity = 9, UpdatedBy = "ann" })).IsError);
        Assert.False((await inventory.MoveInventoryAsync(Move(item, l1, l2, 4))).IsError);
        host.Db.ChangeTracker.Clear();
        Assert.Equal(new[] { 5, 4 }, await Quantities(host, item));

        // Deleting all 4 units at L2 removes that row entirely, so only L1's 5 remain.
        Assert.False((await inventory.DeleteInventoryAsync(new DeleteInventory { ItemId = item, LocationId = l2, Quantity = 4 })).IsError);
        host.Db.ChangeTracker.Clear();
        Assert.Equal(new[] { 5 }, await Quantities(host, item));
    }

    [Fact]
    public async Task Inventory_quantity_and_lot_rules()
    {
        using var host = new ItemsHost();
        var lotted = host.Items("LOTTED")[0];
        // The lot rule is saved before any service call so that the inventory service sees it when
        // it validates the adds.
        lotted.RequireLotNumber = true;
        await host.Db.SaveChangesAsync();
        var (item, l1, l2) = (lotted.Id, host.L1.Id, host.L2.Id);
        var inventory = host.Get<IInventoryService>();

        // These three adds are each rejected as validation errors: quantity 0, a location id that
        // does not exist, and a missing lot number on an item that requires one.
        await Fails(ErrorType.Validation, inventory.AddInventoryAsync(Add(item, l1, 0, "7")));
        await Fails(ErrorType.Validation, inventory.AddInventoryAsync(Add(item, host.UnknownLocationId, 1, "7")));
        await Fails(ErrorType.Validation, inventory.AddInventoryAsync(Add(item, l1, 1)));
        // Lots "7" and "8" at the same location become two separate rows, holding 3 and 5.
        await inventory.AddInventoryAsync(Add(item, l1, 3, "7"));
        await inventory.AddInventoryAsync(Add(item, l1, 5, "8"));
        var lot7 = host.Db.Lots.Single(l => l.LotNumber == "7").Id;
        // GetInventoryQuantityAsync filters by lot id, not lot number, so the id is looked up
        // first; lot 7 alone holds 3.
        Assert.Equal(3, await inventory.GetInventoryQuantityAsync(l1, item, lot7));

        // Moving 4 units of lot 7, which holds only 3, is a conflict. Moving from L1 to L1 is a
        // validation error.
        await Fails(ErrorType.Conflict, inventory.MoveInventoryAsync(Move(item, l1, l2, 4, "7")));
        await Fails(ErrorType.Validation, inventory.MoveInventoryAsync(Move(item, l1, l1, 1, "7")));
        // With no lot given, L1 holds 3 + 5 = 8 across both lots, so deleting 9 is a conflict.
        await Fails(ErrorType.Conflict, inventory.DeleteInventoryAsync(new DeleteInventory { ItemId = item, LocationId = l1, Quantity = 9 }));

        // The lot is matched by id and no quantity is set. The stored result shows that lot 7's
        // row is gone and only lot 8's 5 remain.
        Assert.False((await inventory.AdjustInventoryAsync(new AdjustInventory { ItemId = item, LocationId = l1, LotMatchById = true, LotId = lot7, UpdatedBy = "ann" })).IsError);
        host.Db.ChangeTracker.Clear();
        Assert.Equal(new[] { 5 }, await Quantities(host, item));
    }

    [Fact]
    public async Task Inventory_management_put_move_bulk_move_and_lookup()
    {
        using var host = new ItemsHost();
        var items = host.Items("P1", "P2");
        // Both locations allow multiple items, so P1 and P2 can share L1 and later L2.
        host.L1.MultipleItems = host.L2.MultipleItems = true;
        await host.Db.SaveChangesAsync();
        var management = host.Get<IInventoryManagementService>();
        var (l1, l2) = (host.L1.Id, host.L2.Id);
        var puts = new List<PutComplete>();
        var moves = new List<MoveComplete>();

        // Puts 6 of P1 and 2 of P2 at L1. Each successful put reports one message through
        // puts.Add, and the second callback is ignored.
        foreach (var (item, quantity) in new[] { (items[0].Id, 6), (items[1].Id, 2) })
            Assert.False((await management.CommitInventoryPutAsync(new() { ItemId = item, LocationId = l1, Quantity = quantity, OperatorName = "ann", LotExpirationDateTime = "" }, puts.Add, _ => { })).IsError);
        Assert.Equal(2, puts.Count);
        // Moves 1 of P1, leaving L1 with 5 of P1 and 2 of P2, and L2 with 1 of P1.
        Assert.False((await management.CommitInventoryMoveAsync(new() { ItemId = items[0].Id, SourceLocationId = l1, DestinationLocationId = l2, Quantity = 1, OperatorName = "ann", LotExpirationDateTime = "" }, moves.Add, _ => { })).IsError);
        Assert.Single(moves);
        // Quantity 0 takes everything at the source; one host message per destination row.
        Assert.False((await management.CommitInventoryBulkMoveAsync(new() { SourceLocationId = l1, DestinationLocationId = l2, LocationIds = [l1], QuantityPerLocation = [0], OperatorName = "ann" }, moves.Add, _ => { })).IsError);
        // The bulk move adds two messages, one for P1 and one for P2, after the single move's one,
        // for 3 in all.
        Assert.Equal(3, moves.Count);

        host.Db.ChangeTracker.Clear();
        // L2 now holds P1 1 + 5 = 6 and P2 2, so the sorted quantities are 2 and 6.
        Assert.Equal(new[] { 2, 6 }, await host.Db.Inventories.Where(i => i.LocationId == host.L2.Id).Select(i => i.Quantity).OrderBy(q => q).ToArrayAsync());
        await Fails(ErrorType.NotFound, management.GetInventoriesLocationDataForUserAsync(new GetInventoriesByLocationRequest { LocationName = "NOPE" }));
        // Three MoveComplete history rows match the three host messages: one from the single move
        // and two from the bulk move.
        Assert.Equal(3, await host.Db.HistoryLogs.CountAsync(h => h.Type == HistoryLogRecordType.MoveComplete));
    }

    [Fact]
    public async Task J23_bulk_move_refuses_a_listed_source_outside_the_operators_zones()
    {
        using var host = new ItemsHost();
        var item = host.Items("Z1")[0].Id;
        // L1 and L2 go into zone IN and the new L3 into zone OUT; the user is later given only IN.
        var (inZone, outside) = (new Zone { Name = "IN" }, new Zone { Name = "OUT" });
        var l3 = new Location { Name = "L3", DisplayName = "L3", Zone = outside };
        host.Db.AddRange(inZone, l3);
        host.L1.Zone = host.L2.Zone = inZone;
        host.Db.AppSettings.Single().PerformOrderOperationsFrom = TabletAppType.CynotiaFulfillment;
        await host.Db.SaveChangesAsync();
        var groupId = (await new UserGroupService(host.Db).CreateUserGroupAsync(new AddOrUpdateUserGroup { Name = "Movers" })).Value;
        var userId = (await new UserService(host.Db).CreateAsync(new AddOrUpdateUser { UserName = "ann", Passkey = "an01", UserGroupId = groupId })).Value;
        await new UserService(host.Db).AddZonesAsync(userId, [inZone.Id]);
        // The zone restriction is switched on in the user group's bulk move settings. Only one
        // user group exists at this point, so Single finds the group created above.
        host.Db.UserGroups.Single().InventoryBulkMoveSettings.RestrictBulkMoveByZone = true;
        await host.Db.SaveChangesAsync();
        // Stock is placed at L3, which lies outside the user's zones.
        Assert.False((await host.Get<IInventoryService>().AddInventoryAsync(Add(item, l3.Id, 5))).IsError);

        // Passing UserId makes the bulk move check the operator's zones. Listing L3 as a source is
        // refused with a conflict even though the main source and destination are in zone IN.
        await Fails(ErrorType.Conflict, host.Get<IInventoryManagementService>().CommitInventoryBulkMoveAsync(new() { UserId = userId, SourceLocationId = host.L1.Id, DestinationLocationId = host.L2.Id, LocationIds = [l3.Id], QuantityPerLocation = [0], OperatorName = "ann" }, _ => { }, _ => { }));
        // The refused bulk move leaves all 5 units at L3.
        Assert.Equal(5, await host.Db.Inventories.AsNoTracking().Where(i => i.LocationId == l3.Id).SumAsync(i => i.Quantity));
    }

    [Fact]
    public async Task J23_bulk_move_of_several_sources_into_one_row_reports_the_total_to_the_host()
    {
        using var host = new ItemsHost();
        var item = host.Items("SUM")[0].Id;
        var l3 = new Location { Name = "L3", DisplayName = "L3" };
        host.Db.Locations.Add(l3);
        await host.Db.SaveChangesAsync();
        var inventory = host.Get<IInventoryService>();
        Assert.False((await inventory.AddInventoryAsync(Add(item, host.L1.Id, 5))).IsError);
        Assert.False((await inventory.AddInventoryAsync(Add(item, l3.Id, 5))).IsError);
        var moves = new List<MoveComplete>();

        // Moves 3 from L1 and 4 from L3 into the single L2 row for this item. The host gets one
        // message carrying 3 + 4 = 7, not one message per source.
        Assert.False((await host.Get<IInventoryManagementService>().CommitInventoryBulkMoveAsync(new() { SourceLocationId = host.L1.Id, DestinationLocationId = host.L2.Id, LocationIds = [host.L1.Id, l3.Id], QuantityPerLocation = [3, 4], OperatorName = "ann" }, moves.Add, _ => { })).IsError);
        Assert.Equal(7, Assert.Single(moves).Quantity);
    }

    [Fact]
    public async Task J23_bulk_move_of_lotted_stock_gives_the_host_the_lot()
    {
        using var host = new ItemsHost();
        var lotted = host.Items("LOTMOVE")[0];
        lotted.RequireLotNumber = true;
        await host.Db.SaveChangesAsync();
        var item = lotted.Id;
        // The lotted item requires a lot number, so the stock goes in under lot "L7".
        Assert.False((await host.Get<IInventoryService>().AddInventoryAsync(Add(item, host.L1.Id, 5, "L7"))).IsError);
        var moves = new List<MoveComplete>();

        // Quantity 0 moves everything at L1. The lot then appears both in the host message and in
        // the MoveComplete history row.
        Assert.False((await host.Get<IInventoryManagementService>().CommitInventoryBulkMoveAsync(new() { SourceLocationId = host.L1.Id, DestinationLocationId = host.L2.Id, LocationIds = [host.L1.Id], QuantityPerLocation = [0], OperatorName = "ann" }, moves.Add, _ => { })).IsError);
        Assert.Equal("L7", Assert.Single(moves).Lot);
        Assert.Equal("L7", (await host.Db.HistoryLogs.AsNoTracking().SingleAsync(h => h.Type == HistoryLogRecordType.MoveComplete)).Lot);
    }

    [Fact]
    public async Task J24_movement_report_counts_an_import_by_the_units_it_added()
    {
        using var host = new ItemsHost();
        var item = host.Items("IMP")[0];
        var inventory = host.Get<IInventoryService>();
        Assert.False((await inventory.AddInventoryAsync(Add(item.Id, host.L1.Id, 5))).IsError);
        // An import for the same item and location follows an add of 5.
        Assert.False((await inventory.ImportInventoryAsync(new ImportInventory { ItemNumber = "IMP", Location = "L1", Quantity = 2, UpdatedBy = "ann" })).IsError);

        var movement = (await host.Get<IInventoryMovementReportingService>().GetInventoryMovementAsync(new ReportInventoryMovementFormData { ItemNumber = "IMP" })).Value;
        // The test expects TotalUnitsIn to be the import's 2 units, not to include the 5 placed by
        // the earlier add.
        Assert.Equal(2, movement.TotalUnitsIn);
    }

    /// <summary>
    /// Builds a history row for item R1 from L1, with an optional destination location and a
    /// quantity as text. It is dated one day back unless daysAgo says otherwise.
    /// </summary>
    private static HistoryLog H(HistoryLogRecordType type, string? qty, string? to = null, int daysAgo = 1) =>
        new() { Type = type, ItemNumber = "R1", Location1 = "L1", Location2 = to, Qty1 = qty, RecordDateTime = DateTime.UtcNow.AddDays(-daysAgo) };

    [Fact]
    public async Task J24_summary_aging_and_movement_reports()
    {
        using var host = new ItemsHost();
        var items = host.Items("R1", "R2", "IDLE");
        var now = DateTime.UtcNow;
        // R1 gets rows aged 10 days (4 units) and 45 days (6 units). R2 gets one row aged 100 days
        // (2 units). IDLE has no inventory.
        host.Db.Inventories.AddRange(
            new Inventory { ItemMasterId = items[0].Id, LocationId = host.L1.Id, Quantity = 4, CreateDateTime = now.AddDays(-10), UpdatedDateTime = now.AddDays(-10) },
            new Inventory { ItemMasterId = items[0].Id, LocationId = host.L2.Id, Quantity = 6, CreateDateTime = now.AddDays(-45), UpdatedDateTime = now.AddDays(-45) },
            new Inventory { ItemMasterId = items[1].Id, LocationId = host.L1.Id, Quantity = 2, CreateDateTime = now.AddDays(-100), UpdatedDateTime = now.AddDays(-100) });
        // R1's history is a put of 4, a pull of 1, a move of 2 to L2, an ItemCreated record with
        // no quantity, and a put of 9 from 60 days ago.
        host.Db.HistoryLogs.AddRange(
            H(HistoryLogRecordType.PutComplete, "4"), H(HistoryLogRecordType.PullComplete, "1"), H(HistoryLogRecordType.MoveComplete, "2", "L2"),
            H(HistoryLogRecordType.ItemCreated, null), H(HistoryLogRecordType.PutComplete, "9", daysAgo: 60));
        await host.Db.SaveChangesAsync();

        // IncludeZero lists IDLE with 0. Rows come in item-number order, and R1's two rows sum to
        // 4 + 6 = 10.
        var summary = (await host.Get<IInventoryReportingService>().GetInventorySummaryAsync(new ReportInventorySummaryFormData { IncludeZero = true })).Value;
        Assert.Equal([("IDLE", 0), ("R1", 10), ("R2", 2)], summary.Select(s => (s.Item, s.Quantity)).ToArray());
        // The expected inventory cost for R1 is 0.
        Assert.Equal(0m, summary.Single(s => s.Item == "R1").InventoryCost);
        // The lower-case "r1" still selects R1. ByLocation splits its 10 units into L1's 4 and
        // L2's 6.
        var byLocation = (await host.Get<IInventoryReportingService>().GetInventorySummaryAsync(new ReportInventorySummaryFormData { ItemNumber = "r1", ByLocation = true })).Value;
        Assert.Equal([("L1", 4), ("L2", 6)], byLocation.Select(s => (s.Location, s.Quantity)).ToArray());

        // With the default buckets, R1's 4 units aged 10 days fall in 0-30 and its 6 units aged 45
        // days fall in 31-60. R2's single row gives an oldest age of 100 days.
        var aging = (await host.Get<IInventoryAgingReportingService>().GetInventoryAgingAsync(new ReportInventoryAgingFormData { DateType = InventoryAgingDateType.InventoryCreated })).Value;
        Assert.Equal(["0-30", "31-60", "61-90", "90+"], aging.Buckets);
        Assert.Equal([4, 6, 0, 0], aging.Rows.Single(r => r.ItemNumber == "R1").BucketQuantities);
        Assert.Equal(100, aging.Rows.Single(r => r.ItemNumber == "R2").OldestAgeDays);
        // An empty list of bucket boundaries is rejected as a validation error.
        await Fails(ErrorType.Validation, host.Get<IInventoryAgingReportingService>().GetInventoryAgingAsync(new ReportInventoryAgingFormData { BucketDays = [] }));

        // The test expects three rows: the put, the pull and the move. The ItemCreated record and
        // the 60-day-old put are not among them. Units in are 4 from the put and units out are 1
        // from the pull, so the move counts toward neither total. The move row's from and to come
        // from Location1 and Location2.
        var movement = (await host.Get<IInventoryMovementReportingService>().GetInventoryMovementAsync(new ReportInventoryMovementFormData { ItemNumber = "R1" })).Value;
        Assert.Equal(3, movement.Rows.Count);
        Assert.Equal((4, 1), (movement.TotalUnitsIn, movement.TotalUnitsOut));
        Assert.Equal(("L1", "L2"), movement.Rows.Where(r => r.Type == HistoryLogRecordType.MoveComplete).Select(r => (r.FromLocation, r.ToLocation)).Single());
    }
}
