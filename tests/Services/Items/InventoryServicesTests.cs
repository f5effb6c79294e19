using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.Inventories.Reporting;
using CYNOTIA.Mgr.Services.Inventories.Reporting.Models;
using CYNOTIA.Mgr.Services.InventoryManagement;
using CYNOTIA.Mgr.Services.InventoryManagement.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Items;

/// <summary>
/// J23 inventory and inventory management, J24 inventory reports. The inventory lookups of
/// IInventoryManagementService (by location, by item, for an assignable item) project alias
/// quantities through a correlated subquery that EF turns into SQL APPLY, which SQL Server has and
/// SQLite does not: only their not-found paths run here.
/// </summary>
public class InventoryServicesTests
{
    private static async Task<int[]> Quantities(ItemsHost host, int itemId) =>
        await host.Db.Inventories.AsNoTracking().Where(i => i.ItemMasterId == itemId).OrderBy(i => i.LocationId).Select(i => i.Quantity).ToArrayAsync();

    [Fact]
    public async Task J23_add_adjust_move_and_remove_stock()
    {
        using var host = new ItemsHost();
        var item = host.Items("STOCK")[0];
        var inventory = host.Get<IInventoryService>();

        var added = await inventory.AddInventoryAsync(new AddOrUpdateInventory { ItemId = item.Id, LocationId = host.L1.Id, Quantity = 10, UpdatedBy = "ann" });
        Assert.False(added.IsError);
        Assert.False((await inventory.AddInventoryAsync(new AddOrUpdateInventory { ItemId = item.Id, LocationId = host.L1.Id, Quantity = 2, UpdatedBy = "ann" })).IsError);
        Assert.Equal(12, await inventory.GetInventoryQuantityAsync(host.L1.Id, item.Id, null));

        Assert.False((await inventory.AdjustInventoryAsync(new AdjustInventory { ItemId = item.Id, LocationId = host.L1.Id, Quantity = 9, UpdatedBy = "ann" })).IsError);
        Assert.False((await inventory.MoveInventoryAsync(new MoveInventory { ItemId = item.Id, SrcLocId = host.L1.Id, DstLocId = host.L2.Id, Quantity = 4, UpdatedBy = "ann" })).IsError);
        host.Db.ChangeTracker.Clear();
        Assert.Equal(new[] { 5, 4 }, await Quantities(host, item.Id));

        Assert.False((await inventory.DeleteInventoryAsync(new DeleteInventory { ItemId = item.Id, LocationId = host.L2.Id, Quantity = 4 })).IsError);
        host.Db.ChangeTracker.Clear();
        Assert.Equal(new[] { 5 }, await Quantities(host, item.Id));
    }

    [Fact]
    public async Task Inventory_quantity_and_lot_rules()
    {
        using var host = new ItemsHost();
        var item = host.Items("LOTTED")[0];
        item.RequireLotNumber = true;
        await host.Db.SaveChangesAsync();
        var inventory = host.Get<IInventoryService>();
        var unknownId = host.UnknownLocationId;

        Assert.Equal(ErrorType.Validation, (await inventory.AddInventoryAsync(new AddOrUpdateInventory { ItemId = item.Id, LocationId = host.L1.Id, Quantity = 0, UpdatedBy = "ann" })).FirstError.Type);
        Assert.Equal(ErrorType.Validation, (await inventory.AddInventoryAsync(new AddOrUpdateInventory { ItemId = item.Id, LocationId = unknownId, Quantity = 1, UpdatedBy = "ann" })).FirstError.Type);
        Assert.Equal(ErrorType.Validation, (await inventory.AddInventoryAsync(new AddOrUpdateInventory { ItemId = item.Id, LocationId = host.L1.Id, Quantity = 1, UpdatedBy = "ann" })).FirstError.Type);

        await inventory.AddInventoryAsync(new AddOrUpdateInventory { ItemId = item.Id, LocationId = host.L1.Id, Quantity = 3, LotNumber = "7", UpdatedBy = "ann" });
        await inventory.AddInventoryAsync(new AddOrUpdateInventory { ItemId = item.Id, LocationId = host.L1.Id, Quantity = 5, LotNumber = "8", UpdatedBy = "ann" });
        var lot7 = host.Db.Lots.Single(l => l.LotNumber == "7").Id;
        Assert.Equal(3, await inventory.GetInventoryQuantityAsync(host.L1.Id, item.Id, lot7));

        var tooMuch = await inventory.MoveInventoryAsync(new MoveInventory { ItemId = item.Id, SrcLocId = host.L1.Id, DstLocId = host.L2.Id, Quantity = 4, LotNumber = "7", UpdatedBy = "ann" });
        Assert.Equal(ErrorType.Conflict, tooMuch.FirstError.Type);
        var same = await inventory.MoveInventoryAsync(new MoveInventory { ItemId = item.Id, SrcLocId = host.L1.Id, DstLocId = host.L1.Id, Quantity = 1, LotNumber = "7", UpdatedBy = "ann" });
        Assert.Equal(ErrorType.Validation, same.FirstError.Type);
        Assert.Equal(ErrorType.Conflict, (await inventory.DeleteInventoryAsync(new DeleteInventory { ItemId = item.Id, LocationId = host.L1.Id, Quantity = 9 })).FirstError.Type);

        // A zero adjust removes the lot's row; the other lot stays.
        Assert.False((await inventory.AdjustInventoryAsync(new AdjustInventory { ItemId = item.Id, LocationId = host.L1.Id, Quantity = 0, LotMatchById = true, LotId = lot7, UpdatedBy = "ann" })).IsError);
        host.Db.ChangeTracker.Clear();
        Assert.Equal(new[] { 5 }, await Quantities(host, item.Id));
    }

    [Fact]
    public async Task Inventory_management_put_move_bulk_move_and_lookup()
    {
        using var host = new ItemsHost();
        var items = host.Items("P1", "P2");
        host.L1.MultipleItems = host.L2.MultipleItems = true;
        await host.Db.SaveChangesAsync();
        var management = host.Get<IInventoryManagementService>();
        var legacyPuts = new List<PutComplete>();
        var legacyMoves = new List<MoveComplete>();

        var put = await management.CommitInventoryPutAsync(
            new CommitInventoryPutRequest { ItemId = items[0].Id, LocationId = host.L1.Id, Quantity = 6, OperatorName = "ann", LotExpirationDateTime = "" },
            legacyPuts.Add, _ => { });
        Assert.False(put.IsError);
        Assert.Single(legacyPuts);
        var second = await management.CommitInventoryPutAsync(
            new CommitInventoryPutRequest { ItemId = items[1].Id, LocationId = host.L1.Id, Quantity = 2, OperatorName = "ann", LotExpirationDateTime = "" }, _ => { }, _ => { });
        Assert.False(second.IsError);

        var move = await management.CommitInventoryMoveAsync(
            new CommitInventoryMoveRequest { ItemId = items[0].Id, SourceLocationId = host.L1.Id, DestinationLocationId = host.L2.Id, Quantity = 1, OperatorName = "ann", LotExpirationDateTime = "" },
            legacyMoves.Add, _ => { });
        Assert.False(move.IsError);
        Assert.Single(legacyMoves);

        var bulk = await management.CommitInventoryBulkMoveAsync(
            new CommitInventoryBulkMoveRequest { SourceLocationId = host.L1.Id, DestinationLocationId = host.L2.Id, LocationIds = [host.L1.Id], QuantityPerLocation = [0], OperatorName = "ann" },
            legacyMoves.Add, _ => { });
        Assert.False(bulk.IsError);
        Assert.Equal(3, legacyMoves.Count);

        host.Db.ChangeTracker.Clear();
        Assert.Equal(new[] { 2, 6 }, await host.Db.Inventories.Where(i => i.LocationId == host.L2.Id).Select(i => i.Quantity).OrderBy(q => q).ToArrayAsync());
        Assert.False(await host.Db.Inventories.AnyAsync(i => i.LocationId == host.L1.Id));
        Assert.Equal(ErrorType.NotFound, (await management.GetInventoriesLocationDataForUserAsync(new GetInventoriesByLocationRequest { LocationName = "NOPE" })).FirstError.Type);
        Assert.Equal(3, await host.Db.HistoryLogs.CountAsync(h => h.Type == HistoryLogRecordType.MoveComplete));
    }

    [Fact]
    public async Task J24_summary_aging_and_movement_reports()
    {
        using var host = new ItemsHost();
        var items = host.Items("R1", "R2", "IDLE");
        var now = DateTime.UtcNow;
        host.Db.Inventories.AddRange(
            new Inventory { ItemMasterId = items[0].Id, LocationId = host.L1.Id, Quantity = 4, CreateDateTime = now.AddDays(-10), UpdatedDateTime = now.AddDays(-10) },
            new Inventory { ItemMasterId = items[0].Id, LocationId = host.L2.Id, Quantity = 6, CreateDateTime = now.AddDays(-45), UpdatedDateTime = now.AddDays(-45) },
            new Inventory { ItemMasterId = items[1].Id, LocationId = host.L1.Id, Quantity = 2, CreateDateTime = now.AddDays(-100), UpdatedDateTime = now.AddDays(-100) });
        host.Db.HistoryLogs.AddRange(
            new HistoryLog { Type = HistoryLogRecordType.PutComplete, ItemNumber = "R1", Location1 = "L1", Qty1 = "4", RecordDateTime = now.AddDays(-1) },
            new HistoryLog { Type = HistoryLogRecordType.PullComplete, ItemNumber = "R1", Location1 = "L1", Qty1 = "1", RecordDateTime = now.AddDays(-1) },
            new HistoryLog { Type = HistoryLogRecordType.MoveComplete, ItemNumber = "R1", Location1 = "L1", Location2 = "L2", Qty1 = "2", RecordDateTime = now.AddDays(-1) },
            new HistoryLog { Type = HistoryLogRecordType.ItemCreated, ItemNumber = "R1", RecordDateTime = now.AddDays(-1) },
            new HistoryLog { Type = HistoryLogRecordType.PutComplete, ItemNumber = "R1", Location1 = "L1", Qty1 = "9", RecordDateTime = now.AddDays(-60) });
        await host.Db.SaveChangesAsync();

        var summary = (await host.Get<IInventoryReportingService>().GetInventorySummaryAsync(new ReportInventorySummaryFormData { IncludeZero = true })).Value;
        Assert.Equal([("IDLE", 0), ("R1", 10), ("R2", 2)], summary.Select(s => (s.Item, s.Quantity)).ToArray());
        Assert.Equal(0m, summary.Single(s => s.Item == "R1").InventoryCost);
        var byLocation = (await host.Get<IInventoryReportingService>().GetInventorySummaryAsync(new ReportInventorySummaryFormData { ItemNumber = "r1", ByLocation = true })).Value;
        Assert.Equal([("L1", 4), ("L2", 6)], byLocation.Select(s => (s.Location, s.Quantity)).ToArray());

        var aging = (await host.Get<IInventoryAgingReportingService>().GetInventoryAgingAsync(new ReportInventoryAgingFormData { DateType = InventoryAgingDateType.InventoryCreated })).Value;
        Assert.Equal(["0-30", "31-60", "61-90", "90+"], aging.Buckets);
        Assert.Equal([4, 6, 0, 0], aging.Rows.Single(r => r.ItemNumber == "R1").BucketQuantities);
        Assert.Equal(100, aging.Rows.Single(r => r.ItemNumber == "R2").OldestAgeDays);
        Assert.Equal(ErrorType.Validation, (await host.Get<IInventoryAgingReportingService>().GetInventoryAgingAsync(new ReportInventoryAgingFormData { BucketDays = [] })).FirstError.Type);

        var movement = (await host.Get<IInventoryMovementReportingService>().GetInventoryMovementAsync(new ReportInventoryMovementFormData { ItemNumber = "R1" })).Value;
        Assert.Equal(3, movement.Rows.Count);
        Assert.Equal((4, 1), (movement.TotalUnitsIn, movement.TotalUnitsOut));
        Assert.Equal(("L1", "L2"), movement.Rows.Where(r => r.Type == HistoryLogRecordType.MoveComplete).Select(r => (r.FromLocation, r.ToLocation)).Single());
        Assert.Equal(ErrorType.Validation, (await host.Get<IInventoryMovementReportingService>().GetInventoryMovementAsync(new ReportInventoryMovementFormData { StartDate = now, EndDate = now.AddDays(-1) })).FirstError.Type);
    }
}
