/*
 * Tests the item, alias, BOM, bundle and kit expansion, bundle conversion and lot services over a
 * fresh ItemsHost per test. Each test checks the ErrorOr results and the rows stored in host.Db.
 * Most services come from host.Get; the cancellation test instead builds the conversion service by
 * hand on a second context that shares the host's SQLite connection and carries a save
 * interceptor. NoStubs supplies a default item config, and C builds draft BOM components with a
 * sequence number.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.ItemAliases;
using CYNOTIA.Mgr.Services.ItemAliases.Models;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.ItemBoms.Models;
using CYNOTIA.Mgr.Services.Items.Conversion;
using CYNOTIA.Mgr.Services.Items.Conversion.Models;
using CYNOTIA.Mgr.Services.Items.Core;
using CYNOTIA.Mgr.Services.Items.Core.Models;
using CYNOTIA.Mgr.Services.Items.Create;
using CYNOTIA.Mgr.Services.Items.Create.Models;
using CYNOTIA.Mgr.Services.Items.Update;
using CYNOTIA.Mgr.Services.Items.Update.Models;
using CYNOTIA.Mgr.Services.Kits;
using CYNOTIA.Mgr.Services.Lots;
using CYNOTIA.Mgr.Services.Lots.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

using static CYNOTIA.Tests.Services.Items.ItemsHost;

namespace CYNOTIA.Tests.Services.Items;

/// <summary>J20 items and aliases, J21 BOMs, bundles, kits, J22 lots. ILotService.GetLotGridDataAsync
/// runs SQL Server text through Dapper and needs SQL Server: not run here.</summary>
public class ItemServicesTests
{
    /// <summary>
    /// With this default config, unknown location names in a create are rejected, as
    /// Item_create_and_update_rules shows. Setting CreateMissingLocations instead creates them.
    /// </summary>
    private static readonly AddOrUpdateItemConfig NoStubs = new();
    /// <summary>
    /// Sequence defaults to 1; tests that give two components pass distinct sequences.
    /// </summary>
    private static DraftItemBomComponent C(int itemId, decimal quantity, int sequence = 1) => new() { Sequence = sequence, ItemMasterId = itemId, Quantity = quantity };

    [Fact]
    public async Task J20_create_update_patch_and_alias_an_item()
    {
        using var host = new ItemsHost();
        // The item is created from location names: L1 as home and L2 as a dedicated location.
        var created = await host.Get<IItemCreateService>().CreateAsync(
            new CreateItemWithNames { ItemNumber = "SKU-1", ItemDescription = "Widget", HomeLocation = "L1", DedicatedLocations = ["L2"], IsActive = true },
            NoStubs, "ann");
        Assert.False(created.IsError);
        Assert.True((await host.Get<IItemService>().ItemExistsAsync("SKU-1", "")).Value);

        // The full update by Id sets the description and a UnitCost of 2.5, recorded as bob.
        var updated = await host.Get<IItemUpdateService>().UpdateAsync(
            new UpdateItemWithIds { Id = created.Value, ItemNumber = "SKU-1", ItemDescription = "Widget v2", UnitCost = 2.5m }, NoStubs, "bob");
        Assert.False(updated.IsError);
        // Only Category is listed as patched, so the request's UnitCost of 99 is not applied. The
        // later read still shows 2.5.
        var patched = await host.Get<IItemUpdateService>().PatchAsync("SKU-1", "", new PatchItem { Category = "Tools", UnitCost = 99m }, ["Category"]);
        Assert.False(patched.IsError);

        var aliases = host.Get<IItemAliasService>();
        // The alias stands for 6 units of the item, and the alias lookup returns both the value
        // and that quantity.
        Assert.False((await aliases.CreateAndLinkToItemAsync("W-ALIAS", created.Value, 6, "six pack")).IsError);
        var info = Assert.Single((await aliases.GetAliasesForItem(created.Value)).Value);
        Assert.Equal(("W-ALIAS", 6), (info.Value, info.Quantity));

        var item = await host.Db.ItemMasters.AsNoTracking().Include(i => i.DedicatedLocations).SingleAsync(i => i.Id == created.Value);
        Assert.Equal(("Widget v2", "Tools", 2.5m, "bob"), (item.ItemDescription, item.Category, item.UnitCost, item.UpdatedBy));
        Assert.Null(item.HomeLocationId); // a full update replaces the links the request leaves out
    }

    [Fact]
    public async Task Item_create_and_update_rules()
    {
        using var host = new ItemsHost();
        host.Items("TAKEN");
        var create = host.Get<IItemCreateService>();

        static CreateItemWithIds Ids(string number) => new() { ItemNumber = number };
        static CreateItemWithNames Named(string number, string home) => new() { ItemNumber = number, HomeLocation = home };
        // "taken" collides with the existing TAKEN, and "A" and "a" collide within one batch. Both
        // are conflicts, so item numbers compare without regard to case.
        await Fails(ErrorType.Conflict, create.CreateAsync(Ids("taken"), NoStubs, "ann"));
        await Fails(ErrorType.Conflict, create.CreateAsync([Ids("A"), Ids("a")], NoStubs, "ann"));
        // A blank item number and a bundle with MakeOnly policy are validation errors. The two
        // unknown home locations are expected to give the different error types shown.
        await Fails(ErrorType.Validation, create.CreateAsync(Ids(" "), NoStubs, "ann"));
        await Fails(ErrorType.Validation, create.CreateAsync(Named("B", "NOWHERE"), NoStubs, "ann"));
        await Fails(ErrorType.Conflict, create.CreateAsync(Named("B", "unknown"), NoStubs, "ann"));
        await Fails(ErrorType.Validation, create.CreateAsync(new CreateItemWithIds { ItemNumber = "B", FulfillmentType = FulfillmentType.Bundle, MakeBuyPolicy = MakeBuyPolicy.MakeOnly }, NoStubs, "ann"));

        // CreateMissingLocations creates NEW-LOC and links it as the new item's home location.
        var stubbed = await create.CreateAsync(Named("B", "NEW-LOC"), new AddOrUpdateItemConfig { CreateMissingLocations = true }, "ann");
        Assert.True(await host.Db.Locations.AnyAsync(l => l.Name == "NEW-LOC" && l.Id == host.Db.ItemMasters.Single(i => i.Id == stubbed.Value).HomeLocationId));

        var update = host.Get<IItemUpdateService>();
        // Renaming to an existing item number is a conflict, an unknown id is not found, and
        // SetActiveAsync with an empty list is a validation error.
        await Fails(ErrorType.Conflict, update.UpdateAsync(new UpdateItemWithIds { Id = stubbed.Value, ItemNumber = "TAKEN" }, NoStubs, "ann"));
        await Fails(ErrorType.NotFound, update.UpdateAsync(new UpdateItemWithIds { Id = 999, ItemNumber = "Z" }, NoStubs, "ann"));
        await Fails(ErrorType.Validation, host.Get<IItemService>().SetActiveAsync([], true));
    }

    [Fact]
    public async Task Alias_lookups_and_item_merge()
    {
        using var host = new ItemsHost();
        var (src, dst) = (host.Items("SRC")[0], host.Items("DST")[0]);
        var aliases = host.Get<IItemAliasService>();

        // An alias value may not equal an existing item number in any case, so "dst" conflicts
        // with DST.
        await Fails(ErrorType.Conflict, aliases.CreateAsync("dst"));
        // SHARED is linked to SRC at quantity 2, and linking it to SRC a second time is a
        // conflict.
        var aliasId = (await aliases.CreateAndLinkToItemsAsync("SHARED", [src.Id], 2)).Value;
        await Fails(ErrorType.Conflict, aliases.LinkAliasToItemAsync(aliasId, src.Id, 1));
        // The import's "shared" matches the existing SHARED alias and links it to DST with
        // quantity 4.
        Assert.False((await aliases.ImportAsync(new ImportItemAlias { Value = "shared", ItemNumber = "DST", Quantity = 4 })).IsError);
        Assert.Equal(4, (await aliases.GetAliasesForItem(dst.Id)).Value.Single().Quantity);

        host.Db.Inventories.Add(new Inventory { ItemMasterId = src.Id, LocationId = host.L1.Id, Quantity = 5 });
        await host.Db.SaveChangesAsync();
        // Merging moves SRC's 5 units to DST and removes SRC. GenerateAliasFromSource adds an
        // alias "SRC" to DST.
        var merged = await host.Get<IItemService>().MergeItemsAsync(
            new MergeItemsWithNames { SourceItemNumber = "SRC", DestinationItemNumber = "DST", GenerateAliasFromSource = true }, "ann");
        Assert.False(merged.IsError);
        host.Db.ChangeTracker.Clear();
        Assert.False(await host.Db.ItemMasters.AnyAsync(i => i.ItemNumber == "SRC"));
        Assert.Equal(5, await host.Db.Inventories.Where(i => i.ItemMasterId == dst.Id).SumAsync(i => i.Quantity));
        Assert.Contains((await aliases.GetAliasesForItem(dst.Id)).Value, a => a.Value == "SRC");
        // Merging an item into itself is a validation error.
        await Fails(ErrorType.Validation, host.Get<IItemService>().MergeItemsAsync(new MergeItemsWithIds { SourceId = dst.Id, DestinationId = dst.Id }, "ann"));
    }

    [Fact]
    public async Task J21_bundle_and_kit_lines_expand_with_multiplied_quantities()
    {
        using var host = new ItemsHost();
        var items = host.Items("BUNDLE", "INNER", "A", "C", "KIT");
        var (bundle, inner, a, c, kit) = (items[0], items[1], items[2], items[3], items[4]);
        (bundle.FulfillmentType, inner.FulfillmentType, kit.FulfillmentType) = (FulfillmentType.Bundle, FulfillmentType.Bundle, FulfillmentType.Kit);
        await host.Db.SaveChangesAsync();

        var boms = host.Get<IItemBomService>();
        // INNER's BOM is half a unit of C.
        await boms.SetActiveAsync(new SetActiveItemBom { ItemMasterId = inner.Id, Components = [C(c.Id, 0.5m, 1)] });
        // BUNDLE's BOM is 2 A plus 3 INNER, and INNER is itself a bundle.
        var bundleVersion = await boms.SetActiveAsync(new SetActiveItemBom
        {
            ItemMasterId = bundle.Id,
            Components = [C(a.Id, 2, 1), C(inner.Id, 3, 2)]
        });
        await boms.SetActiveAsync(new SetActiveItemBom { ItemMasterId = kit.Id, Components = [C(a.Id, 2, 1)] });

        var order = new SalesOrder { OrderNumber = "SO-1", ClientOrderNumber = "", Notes = "", ExternalId = "", ExternalSystem = "", Barcode = "" };
        order.CustomField1 = order.CustomField2 = order.CustomField3 = order.CustomField4 = "";
        var bundleLine = new ItemOrderLine { Order = order, LineNumber = 1, Quantity = 5, ItemMasterId = bundle.Id, FulfillmentTypeSnapshot = FulfillmentType.Bundle };
        var kitLine = new ItemOrderLine { Order = order, LineNumber = 2, Quantity = 3, ItemMasterId = kit.Id, FulfillmentTypeSnapshot = FulfillmentType.Kit };
        var ticket = new PickTicket { Order = order, PickTicketNumber = "PT-1" };
        host.Db.AddRange(bundleLine, kitLine, ticket);
        await host.Db.SaveChangesAsync();

        // For a line quantity of 5, A expands to 5 × 2 = 10. C expands through INNER as 5 × 3 ×
        // 0.5 = 7.5, which the expanded line holds as 8.
        var bundleLines = (await host.Get<IBundleExpansionService>().ExpandBundleLineAsync(bundleLine, ticket)).Value;
        Assert.Equal([(a.Id, 10), (c.Id, 8)], bundleLines.Select(l => (l.ItemMasterId, l.Quantity)).OrderBy(x => x.ItemMasterId).ToArray());
        // Every expanded line, including C reached through INNER, is flagged as a bundle component
        // and points to BUNDLE's own BOM version.
        Assert.All(bundleLines, l => Assert.Equal((true, bundleVersion.Value), (l.IsBundleComponent, l.OriginatingItemBomVersionId!.Value)));
        var kitLines = (await host.Get<IKitExpansionService>().ExpandKitLineAsync(kitLine, ticket)).Value;
        // The kit line of 3 with 2 A per kit gives one line of 6. Passing the bundle line to kit
        // expansion is a validation error.
        Assert.Equal(6, Assert.Single(kitLines).Quantity);
        await Fails(ErrorType.Validation, host.Get<IKitExpansionService>().ExpandKitLineAsync(bundleLine, ticket));
    }

    [Fact]
    public async Task Bom_version_rules_and_phantoms()
    {
        using var host = new ItemsHost();
        var items = host.Items("TOP", "LEAF", "PHANTOM", "OTHER");
        var (top, leaf, phantom, other) = (items[0], items[1], items[2], items[3]);
        var boms = host.Get<IItemBomService>();

        // These BOM errors are matched by code rather than type: a BOM listing its own item and a
        // BOM with no components.
        await Fails("ItemBom.SelfReference", boms.CreateBomAsync(new CreateItemBom { ItemMasterId = top.Id, Components = [C(top.Id, 1)] }));
        await Fails("ItemBom.NoComponents", boms.CreateBomAsync(new CreateItemBom { ItemMasterId = top.Id }));

        // SetActiveAsync gives the active version; CreateBomAsync gives a draft.
        var first = (await boms.SetActiveAsync(new SetActiveItemBom { ItemMasterId = top.Id, Components = [C(leaf.Id, 1)] })).Value;
        var draft = (await boms.CreateBomAsync(new CreateItemBom { ItemMasterId = top.Id, Components = [C(leaf.Id, 1)] })).Value;
        // An Active version given an effective date is refused. Only drafts can be edited, and
        // only active versions can be retired.
        await Fails("ItemBom.ActiveWithWindow", boms.AddVersionAsync(new AddItemBomVersion { ItemMasterId = top.Id, Status = ItemBomVersionStatus.Active, EffectiveDatetime = DateTime.UtcNow, Components = [C(leaf.Id, 1)] }));
        await Fails("ItemBom.NotDraft", boms.UpdateDraftComponentsAsync(first, [C(other.Id, 1)]));
        await Fails("ItemBom.NotActive", boms.RetireVersionAsync(draft));

        // The draft becomes: 2 LEAF and 3 PHANTOM, where PHANTOM's own BOM is 4 OTHER.
        await boms.SetActiveAsync(new SetActiveItemBom { ItemMasterId = phantom.Id, Components = [C(other.Id, 4)] });
        // The draft now holds 2 LEAF and 3 PHANTOM.
        Assert.False((await boms.UpdateDraftComponentsAsync(draft, [C(leaf.Id, 2, 1), C(phantom.Id, 3, 2)])).IsError);
        // The phantom flag is written straight to the database with ExecuteUpdate, bypassing the
        // service.
        await host.Db.ItemBomComponents.Where(c => c.ItemBomVersionId == draft && c.ItemMasterId == phantom.Id).ExecuteUpdateAsync(s => s.SetProperty(c => c.IsPhantom, true));
        // Publishing the draft makes it the active version and marks the first version Superseded.
        Assert.False((await boms.PublishVersionAsync(draft)).IsError);

        host.Db.ChangeTracker.Clear();
        Assert.Equal(ItemBomVersionStatus.Superseded, (await host.Db.ItemBomVersions.FindAsync(first))!.Status);
        Assert.Equal(draft, (await boms.GetActiveAsync(top.Id, null, DateTime.UtcNow)).Value.Id);
        var resolved = (await host.Get<IResolveBomService>().ResolveAsync(top.Id, null, DateTime.UtcNow)).Value;
        // Resolving lists LEAF at 2 and replaces PHANTOM with its own BOM: 3 × 4 = 12 OTHER.
        // PHANTOM itself does not appear.
        Assert.Equal([(leaf.Id, 2m), (other.Id, 12m)], resolved.Components.Select(c => (c.ItemMasterId, c.EffectiveQuantity)).OrderBy(x => x.ItemMasterId).ToArray());
        // Once the only active version is retired, the active lookup returns an error.
        Assert.False((await boms.RetireVersionAsync(draft)).IsError);
        Assert.True((await boms.GetActiveAsync(top.Id, null, DateTime.UtcNow)).IsError);
    }

    [Fact]
    public async Task Convert_item_to_bundle_sets_an_active_bom()
    {
        using var host = new ItemsHost();
        var items = host.Items("PACK", "PART");
        // One case: the lookup leans on SQL Server's case-insensitive collation, which SQLite lacks.
        var result = await host.Get<IItemBundleConversionService>().ConvertToBundleAsync(
            new ConvertItemToBundle { ItemMasterId = items[0].Id, Components = [new() { ItemNumber = " PART", Quantity = 2 }, new() { ItemNumber = "PART", Quantity = 1 }] }, "ann");
        Assert.False(result.IsError);
        host.Db.ChangeTracker.Clear();
        // The conversion switches the item's fulfillment type to Bundle.
        Assert.Equal(FulfillmentType.Bundle, (await host.Db.ItemMasters.FindAsync(items[0].Id))!.FulfillmentType);
        var bom = (await host.Get<IItemBomService>().GetActiveAsync(items[0].Id, null, DateTime.UtcNow)).Value;
        Assert.Equal(3m, Assert.Single(bom.Components).Quantity);
    }

    /// <summary>Cancels the request as the bill is being saved.</summary>
    private sealed class CancelOnSave(CancellationTokenSource request) : SaveChangesInterceptor
    {
        /// <summary>
        /// Cancels the request and then throws if this save's token is already cancelled. When the
        /// service passes the request token to the save, the save stops here and never reaches the
        /// base call.
        /// </summary>
        public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
        {
            request.Cancel();
            cancellationToken.ThrowIfCancellationRequested();
            return base.SavingChangesAsync(eventData, result, cancellationToken);
        }
    }

    [Fact]
    public async Task Convert_item_to_bundle_restores_the_item_when_the_bill_save_is_cancelled()
    {
        using var host = new ItemsHost();
        var items = host.Items("PACK", "PART");
        using var request = new CancellationTokenSource();
        // A second context over the host's own SQLite connection, so it sees the host's data and
        // host.Db can read back what it wrote. Only this context has the cancelling interceptor.
        using var db = new ManagerContext(new DbContextOptionsBuilder<ManagerContext>()
            .UseSqlite(host.Db.Database.GetDbConnection()).AddInterceptors(new CancelOnSave(request)).Options);
        // The services are built by hand on the intercepted context so that their saves pass
        // through CancelOnSave.
        var conversion = new ItemBundleConversionService(db, new ItemBomService(db));

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => conversion.ConvertToBundleAsync(
            new ConvertItemToBundle { ItemMasterId = items[0].Id, Components = [new() { ItemNumber = "PART", Quantity = 1 }] }, "ann", request.Token));
        // Read fresh through host.Db, the item is still a plain Item after the cancelled
        // conversion.
        Assert.Equal(FulfillmentType.Item, (await host.Db.ItemMasters.AsNoTracking().SingleAsync(i => i.Id == items[0].Id)).FulfillmentType);
    }

    [Fact]
    public async Task J22_lots_create_patch_merge_and_delete()
    {
        using var host = new ItemsHost();
        var lots = host.Get<ILotService>();
        var item = host.Items("LOTTED")[0];
        var source = (await lots.CreateAsync(new AddOrUpdateLot { LotNumber = "100", ExpirationDate = new DateTime(2030, 1, 1) }, "ann")).Value;
        var destination = (await lots.CreateAsync(new AddOrUpdateLot { LotNumber = "200" }, "ann")).Value;

        // A duplicate lot number is a conflict, both on create and when renaming 200 to 100.
        await Fails(ErrorType.Conflict, lots.CreateAsync(new AddOrUpdateLot { LotNumber = "100" }, "ann"));
        await Fails(ErrorType.Conflict, lots.UpdateAsync("200", new AddOrUpdateLot { LotNumber = "100" }, "ann"));
        Assert.True((await lots.LotNumberMatchesRegexAsync("123")).Value);
        // Only ExpirationDate is listed as patched, so the LotNumber "ignored" is not applied.
        Assert.False((await lots.PatchAsync("200", new AddOrUpdateLot { LotNumber = "ignored", ExpirationDate = new DateTime(2031, 1, 1) }, ["ExpirationDate"], "bob")).IsError);

        // Source lot 100 holds 3 at L1 and 5 at L2; destination lot 200 holds 4 at L1.
        host.Db.Inventories.AddRange(
            new Inventory { ItemMasterId = item.Id, LocationId = host.L1.Id, LotId = source, Quantity = 3 },
            new Inventory { ItemMasterId = item.Id, LocationId = host.L1.Id, LotId = destination, Quantity = 4 },
            new Inventory { ItemMasterId = item.Id, LocationId = host.L2.Id, LotId = source, Quantity = 5 });
        await host.Db.SaveChangesAsync();
        // On-hand quantity sums the source lot's rows, 3 + 5 = 8, and the lot cannot be deleted
        // while stock refers to it.
        Assert.Equal(8, (await lots.GetReferenceCountsAsync(source)).Value.OnHandQuantity);
        await Fails(ErrorType.Conflict, lots.DeleteAsync("100"));

        // At L1 the source row folds into the destination row (3 + 4 = 7), counting as one
        // combined. At L2 the row changes lot (5), counting as one moved. That makes 8 units
        // moved, and KeepSourceExpirationDate takes the source lot's date.
        var merged = (await lots.MergeAsync(new MergeLotsWithNumbers { SourceLotNumber = "100", DestinationLotNumber = "200", KeepSourceExpirationDate = true }, "ann")).Value;
        Assert.Equal((1, 1, 8, true), (merged.InventoryCombined, merged.InventoryMoved, merged.QuantityMoved, merged.ExpirationDateTaken));
        host.Db.ChangeTracker.Clear();
        Assert.False((await lots.LotExistsAsync("100")).Value);
        Assert.Equal([7, 5], await host.Db.Inventories.Where(i => i.LotId == destination).OrderBy(i => i.LocationId).Select(i => i.Quantity).ToListAsync());

        var spare = (await lots.CreateAsync(new AddOrUpdateLot { LotNumber = "300" }, "ann")).Value;
        // Deleting an unused lot by id succeeds, and a second delete of the same id is not found.
        Assert.False((await lots.DeleteAsync(spare)).IsError);
        await Fails(ErrorType.NotFound, lots.DeleteAsync(spare));
    }
}
