/*
 * Tests the legacy inventory, bundle, reporting, cycle count, purchase order and item services on
 * a LegacyHost database. Most services are constructed directly on host.Db. The item service is
 * resolved from the host's provider. Each test seeds items and locations through small helpers,
 * calls the service, and checks return values or ErrorCode results. Saved state is read back,
 * often without tracking, so the assertions follow the database.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

#pragma warning disable CS0618

namespace CYNOTIA.Tests.Services.Legacy;

/// <summary>Legacy inventory, items, bundles, cycle counts and purchase orders on the SQLite stand-in;
/// everything here runs through EF LINQ, nothing needs SQL Server (the inventory summary is built in
/// LINQ, not from the InventoriesView SQL view).</summary>
public class LegacyInventoryTests
{
    /// <summary>
    /// Adds and saves one location per name, each with the same display name, and returns them in
    /// argument order with their Ids.
    /// </summary>
    private static Location[] Locations(LegacyHost host, params string[] names)
    {
        var locations = names.Select(n => new Location { Name = n, DisplayName = n }).ToArray();
        host.Db.Locations.AddRange(locations);
        host.Db.SaveChanges();
        return locations;
    }

    [Fact]
    public async Task Inventory_is_added_adjusted_moved_and_deleted()
    {
        using var host = new LegacyHost();
        var inventory = new LegacyInventoryService(host.Db);
        var item = host.Items("SKU1")[0];
        // The var pattern in the switch captures the returned array so both locations come out as
        // one tuple in a single expression.
        var (a, b) = Locations(host, "A-01", "B-01") switch { var l => (l[0], l[1]) };

        Assert.True(await inventory.AddInventoryAsync(a.Id, item.Id, 10, null, null));
        // Adds accumulate: 10 then 5 gives 15 in A-01.
        Assert.True(await inventory.AddInventoryAsync(a.Id, item.Id, 5, null, null));
        Assert.Equal(15, await inventory.GetInventoryQuantityAsync(a.Id, item.Id));
        // The adjustment sets the quantity to 12 rather than adding to it. Moving 4 to B-01 then
        // leaves 8 and 4.
        Assert.True(await inventory.AdjustInventoryAsync(a.Id, item.Id, 12, null, null));
        Assert.True(await inventory.MoveInventoryAsync(a.Id, b.Id, item.Id, 4, null, null));
        Assert.Equal(8, await inventory.GetInventoryQuantityAsync(a.Id, item.Id));
        Assert.Equal(4, await inventory.GetInventoryQuantityAsync(b.Id, item.Id));

        // Adding with a lot number creates the lot "LOT9". The stock is kept apart from B-01's
        // lotless 4 units.
        Assert.True(await inventory.AddInventoryAsync(b.Id, item.Id, 3, null, null, "LOT9"));
        int lotId = host.Db.Lots.Single(l => l.LotNumber == "LOT9").Id;
        Assert.Equal(3, await inventory.GetInventoryQuantityAsync(b.Id, item.Id, lotId));
        // With no item filter, B-01 returns two rows: the lotless 4 and the lot's 3.
        Assert.Equal(2, (await inventory.GetInventoryAsync(b.Id, null)).Count);

        // Deleting all 8 units in A-01 removes its row entirely, so the next read is empty.
        Assert.True(await inventory.DeleteInventoryAsync(a.Id, item.Id, 8));
        Assert.Empty(await inventory.GetInventoryAsync(a.Id, item.Id));
        // Clearing the lot row leaves only B-01's lotless 4 units.
        Assert.True(await inventory.ClearInventoryAsync(b.Id, item.Id, lotId));
        Assert.Equal(4, await inventory.GetInventoryQuantityAsync(b.Id, item.Id));

        // The import resolves the item and location by name, and an ErrorCode of 0 means the
        // import succeeded.
        var imported = await inventory.AddInventoryAsync(new LegacyImportInventory { ItemNumber = "SKU1", Location = "A-01", Quantity = 2 });
        Assert.Equal(0, imported.ErrorCode);
        Assert.True(await inventory.DeleteAllInventoryAsync());
        Assert.Empty(host.Db.Inventories.AsNoTracking());
    }

    [Fact]
    public async Task Inventory_refuses_negative_quantities_unknown_locations_and_short_moves()
    {
        using var host = new LegacyHost();
        var inventory = new LegacyInventoryService(host.Db);
        var item = host.Items("SKU1")[0];
        var a = Locations(host, "A-01")[0];

        Assert.False(await inventory.AddInventoryAsync(a.Id, item.Id, -1, null, null));
        Assert.False(await inventory.AddInventoryAsync(999, item.Id, 1, null, null));
        // An unknown location name in an import is reported as ErrorCode 1 rather than by
        // exception.
        Assert.Equal(1, (await inventory.AddInventoryAsync(new LegacyImportInventory { ItemNumber = "SKU1", Location = "nowhere", Quantity = 1 })).ErrorCode);
        Assert.True(await inventory.AddInventoryAsync(a.Id, item.Id, 2, null, null));
        Assert.False(await inventory.MoveInventoryAsync(a.Id, 999, item.Id, 1, null, null));
        // Deleting 3 from a location holding 2 is refused.
        Assert.False(await inventory.DeleteInventoryAsync(a.Id, item.Id, 3));
        Assert.False(await inventory.UpdateInventoryAsync(a.Id, item.Id, -5, null, null));
        // The quantity is still 2, so none of the refused calls changed the stock.
        Assert.Equal(2, await inventory.GetInventoryQuantityAsync(a.Id, item.Id));
    }

    [Fact]
    public async Task Bundle_holds_its_components_and_refuses_a_missing_one()
    {
        using var host = new LegacyHost();
        var bundles = new LegacyItemBundleService(host.Db);
        var items = host.Items("C1", "C2");

        // The bundle is stored as a KitHeader whose id is created.Value, with one KitItem per
        // component.
        var created = await bundles.CreateAsync(new LegacyAddOrUpdateItemBundle
        {
            BundleNumber = "B1", Enabled = true,
            Items = [new() { ItemId = items[0].Id, Quantity = 2 }, new() { ItemId = items[1].Id, Quantity = 1 }]
        });
        Assert.Equal(2, host.Db.KitItems.Count(k => k.KitHeaderId == created.Value));
        // A duplicate bundle number is refused with Conflict, even with no components.
        Assert.Equal(ErrorType.Conflict, (await bundles.CreateAsync(new LegacyAddOrUpdateItemBundle { BundleNumber = "B1" })).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await bundles.CreateAsync(new LegacyAddOrUpdateItemBundle
            { BundleNumber = "B2", Items = [new() { ItemId = 999, Quantity = 1 }] })).FirstError.Type);

        // Importing B1 with only C2 at quantity 5 replaces the component list. One KitItem, with
        // quantity 5, is left.
        Assert.False((await bundles.ImportAsync(new LegacyImportItemBundle { BundleNumber = "B1", Items = [new() { ItemNumber = "C2", Quantity = 5 }] })).IsError);
        Assert.Equal(5, host.Db.KitItems.AsNoTracking().Single(k => k.KitHeaderId == created.Value).Quantity);
        Assert.Equal(ErrorType.NotFound, (await bundles.ImportAsync(new LegacyImportItemBundle { BundleNumber = "B3", Items = [new() { ItemNumber = "nope" }] })).FirstError.Type);

        Assert.False((await bundles.DisableAsync(created.Value)).IsError);
        Assert.False(host.Db.Kits.AsNoTracking().Single().Enabled);
        Assert.False((await bundles.DeleteAsync(created.Value)).IsError);
        // After the delete, the bundle can no longer be found to enable.
        Assert.Equal(ErrorType.NotFound, (await bundles.EnableAsync(created.Value)).FirstError.Type);
    }
    [Fact]
    public async Task Inventory_summary_totals_per_item_and_lists_zero_items_on_request()
    {
        using var host = new LegacyHost();
        var inventory = new LegacyInventoryService(host.Db);
        var reports = new LegacyInventoryReportingService(host.Db);
        var items = host.Items("SKU1", "SKU2");
        var l = Locations(host, "A-01", "B-01");
        // SKU1 has 4 units under lot L1 in A-01 and 6 under lot L2 in B-01. SKU2 has no stock.
        await inventory.AddInventoryAsync(l[0].Id, items[0].Id, 4, null, null, "L1");
        await inventory.AddInventoryAsync(l[1].Id, items[0].Id, 6, null, null, "L2");

        var summary = (await reports.GetInventorySummaryAsync(new LegacyReportInventorySummaryFormData())).Value;
        // By default there is one row per stocked item: SKU1 with 4 plus 6, which is 10.
        Assert.Equal(10, Assert.Single(summary).Quantity);
        Assert.Equal(2, (await reports.GetInventorySummaryAsync(new LegacyReportInventorySummaryFormData { IncludeZero = true })).Value.Count);
        // With ByLot set, there is one row per lot, so the Lots values are L1 and L2.
        Assert.Equal(["L1", "L2"], (await reports.GetInventorySummaryAsync(new LegacyReportInventorySummaryFormData { ByLot = true })).Value.Select(r => r.Lots).Order());
        // SKU2 has no stock, and zero rows are left out unless IncludeZero is set, so filtering on
        // SKU2 gives nothing.
        Assert.Empty((await reports.GetInventorySummaryAsync(new LegacyReportInventorySummaryFormData { ItemNumber = "SKU2" })).Value);
    }

    [Fact]
    public async Task Cycle_count_tasks_are_recorded_once_per_location()
    {
        using var host = new LegacyHost();
        var inventory = new LegacyInventoryService(host.Db);
        var counts = new LegacyCycleCountService(host.Db);
        var item = host.Items("SKU1")[0];
        var l = Locations(host, "A-01", "B-01", "C-01");
        await inventory.AddInventoryAsync(l[0].Id, item.Id, 1, null, null);
        await inventory.AddInventoryAsync(l[1].Id, item.Id, 1, null, null);

        // The item is stocked in A-01 and B-01, so two tasks are created.
        Assert.Equal(2, (await counts.CreateTasksForItemsAsync([item.Id], null)).Value);
        // Both inventory rows sit in locations that already have tasks, so no new tasks are
        // created.
        Assert.Equal(0, (await counts.CreateTasksForInventoriesAsync(host.Db.Inventories.Select(i => i.Id).ToList(), null)).Value);
        // A-01 already has a task. C-01 holds no stock but gets one, so the count is 1.
        Assert.Equal(1, (await counts.CreateTasksForLocationsAsync([l[0].Id, l[2].Id], null)).Value);
        Assert.Equal(ErrorType.Validation, (await counts.CreateTasksForLocationsAsync([], null)).FirstError.Type);

        // All tasks are removed so the import-style calls below start from an empty table.
        host.Db.CycleCountTasks.RemoveRange(host.Db.CycleCountTasks);
        host.Db.SaveChanges();
        Assert.Equal(0, (await counts.CreateTaskAsync(new LegacyImportWorkQueueRecord { Location = "A-01", ItemNumber = "SKU1", Group = "G" })).ErrorCode);
        // A second record for A-01, this time without an item number, returns ErrorCode 2.
        Assert.Equal(2, (await counts.CreateTaskAsync(new LegacyImportWorkQueueRecord { Location = "A-01", Group = "G" })).ErrorCode);
        Assert.Equal(1, (await counts.CreateTaskAsync(new LegacyImportWorkQueueRecord { Location = "nowhere", Group = "G" })).ErrorCode);
        // Only the first record was saved, and it carries SKU1's id.
        Assert.Equal(item.Id, host.Db.CycleCountTasks.AsNoTracking().Single().ItemMasterId);
    }
    [Fact]
    public async Task Legacy_po_is_added_received_and_approved()
    {
        using var host = new LegacyHost();
        // The legacy PO service is given the same context and a PoService built on it.
        var pos = new LegacyPoService(host.Db, new CYNOTIA.Mgr.Services.PurchaseOrders.PoService(host.Db));
        host.Items("SKU1");
        var po = new LegacyImportPoHeader { PoNumber = "PO1", VendorName = "V", PoDetails = [new() { LineNumber = 1, ItemNumber = "SKU1", ExpectedQuantity = 10 }] };

        Assert.Equal(0, (await pos.AddPoAsync(po)).ErrorCode);
        // Adding the same PO number again returns ErrorCode 2. A line with an unknown item number
        // returns 1.
        Assert.Equal(2, (await pos.AddPoAsync(po)).ErrorCode);
        Assert.Equal(1, (await pos.AddPoAsync(new LegacyImportPoHeader { PoNumber = "PO2", PoDetails = [new() { LineNumber = 1, ItemNumber = "nope" }] })).ErrorCode);
        po.PoDetails[0].ExpectedQuantity = 12;
        // Changing the expected quantity on the same import object and calling AddOrUpdatePoAsync
        // updates the saved line to 12.
        Assert.Equal(0, (await pos.AddOrUpdatePoAsync(po)).ErrorCode);
        Assert.True((await pos.GetPoByPoNumber("PO1")).Succeeded);
        Assert.False((await pos.GetPoByPoNumber("PO2")).Succeeded);

        var line = host.Db.PoDetails.Single();
        Assert.Equal(12, line.ExpectedQuantity);
        var receipt = new PoDetailReceipt { PoDetailId = line.Id, ReceivedQuantity = 12 };
        host.Db.PoDetailReceipts.Add(receipt);
        host.Db.SaveChanges();
        // Approving with 10 overwrites the receipt's received quantity of 12.
        await pos.ApproveReceiptAsync(receipt.Id, 10);
        Assert.Equal(10, host.Db.PoDetailReceipts.AsNoTracking().Single().ReceivedQuantity);
        // Once the receipt is approved, rejecting it throws. Deleting the PO that holds it also
        // throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => pos.RejectReceiptAsync(receipt.Id, 11));
        await Assert.ThrowsAsync<InvalidOperationException>(() => pos.DeletePoAsync(line.PoHeaderId));
    }
    [Fact]
    public async Task Item_is_added_updated_checked_and_deleted()
    {
        using var host = new LegacyHost();
        var items = host.Get<ILegacyItemService>();
        Locations(host, "HOME");

        Assert.Equal(0, (await items.AddItemAsync(new LegacyImportItemMaster { ItemNumber = "SKU1", ItemDescription = "first", HomeLocation = "HOME", IsActive = true })).ErrorCode);
        Assert.Equal(2, (await items.AddItemAsync(new LegacyImportItemMaster { ItemNumber = "SKU1" })).ErrorCode);
        Assert.Equal(1, (await items.AddItemAsync(new LegacyImportItemMaster { ItemNumber = "SKU2", HomeLocation = "nowhere" })).ErrorCode);
        // AddOrUpdateItemAsync changes the description and case quantity of the existing SKU1.
        Assert.Equal(0, (await items.AddOrUpdateItemAsync(new LegacyImportItemMaster { ItemNumber = "SKU1", ItemDescription = "changed", CaseQuantity = 6 })).ErrorCode);
        var item = await items.LookupItemAsync("SKU1");
        Assert.Equal(("changed", 6), (item!.ItemDescription, item.CaseQuantity));
        // SKU2 was refused by the add above, so the lookup returns null.
        Assert.Null(await items.LookupItemAsync("SKU2"));

        int importedId = (await items.ImportAsync(new CYNOTIA.Mgr.Services.Items.Models.ImportItem { ItemNumber = "SKU3", Category = "C" })).Value;
        Assert.Equal("C", host.Db.ItemMasters.AsNoTracking().Single(i => i.Id == importedId).Category);
        // A kit header named K1 makes CheckForItemAsync report that number as a bundle.
        host.Db.Kits.Add(new KitHeader { KitNumber = "K1" });
        host.Db.SaveChanges();
        Assert.Equal([Mgr.Services.ZZZLegacy.Enums.LegacyItemCheckResult.Item, Mgr.Services.ZZZLegacy.Enums.LegacyItemCheckResult.Bundle, Mgr.Services.ZZZLegacy.Enums.LegacyItemCheckResult.None],
            [await items.CheckForItemAsync("SKU1"), await items.CheckForItemAsync("K1"), await items.CheckForItemAsync("x")]);

        var home = host.Db.Locations.Single();
        // SKU1 now holds stock at HOME.
        await new LegacyInventoryService(host.Db).AddInventoryAsync(home.Id, item.Id, 1, null, null);
        // Deleting an item with stock returns ErrorCode 1. SKU3 has none and is deleted.
        Assert.Equal(1, (await items.DeleteItemAsync(item.Id, "tester")).ErrorCode);
        Assert.Equal(0, (await items.DeleteItemAsync(importedId, "tester")).ErrorCode);
        // DeleteAllItemsAsync returns 0, yet the stocked SKU1 remains the only item afterwards.
        Assert.Equal(0, (await items.DeleteAllItemsAsync("tester")).ErrorCode);
        Assert.Equal("SKU1", host.Db.ItemMasters.AsNoTracking().Single().ItemNumber);
    }

    [Fact]
    public async Task Item_import_stores_its_aliases_and_dedicated_locations()
    {
        using var host = new LegacyHost();
        var items = host.Get<ILegacyItemService>();
        Locations(host, "D-01", "D-02");
        // Builds SKU1 with one alias, "UPC-A", and a single dedicated location.
        LegacyImportItemMaster Import(string dedicated) =>
            new() { ItemNumber = "SKU1", IsActive = true, ItemAliasValues = [new() { Value = "UPC-A", Quantity = 1 }], DedicatedLocations = [dedicated] };

        Assert.Equal(0, (await items.AddItemAsync(Import("D-01"))).ErrorCode);
        Assert.Equal(LegacyItemCheckResult.Alias, await items.CheckForItemAsync("UPC-A"));
        Assert.Equal(["D-01"], host.Db.ItemMasters.AsNoTracking().SelectMany(i => i.DedicatedLocations).Select(l => l.Name));

        // Clearing the tracker makes the update load the item and its relations from the database
        // instead of reusing the instances tracked from the first import.
        host.Db.ChangeTracker.Clear();
        Assert.Equal(0, (await items.AddOrUpdateItemAsync(Import("D-02"))).ErrorCode);
        // The dedicated locations are replaced rather than appended, leaving only D-02.
        Assert.Equal(["D-02"], host.Db.ItemMasters.AsNoTracking().SelectMany(i => i.DedicatedLocations).Select(l => l.Name));
        // Both imports together leave exactly one ItemMetadata row.
        Assert.Equal(1, host.Db.ItemMetadata.Count());
    }
}
