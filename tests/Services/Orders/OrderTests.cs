/*
 * Builds a service container around one ManagerContext with the real order services and a scoped
 * generated mediator, then seeds a small catalogue. The tests drive sales orders, work orders, the
 * item order-line factory and validator, and order processes through those services. They check
 * both the ErrorOr results and the rows left in the database. Every test calls TestDb.Create, then
 * Build, then SeedAsync before touching a service. Events the services publish reach
 * OrderEventLog's static queue, which every test shares, so each test looks only for its own order
 * ids.
 */
using System.Collections.Concurrent;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;
using CYNOTIA.Mgr.Services.Abst.Events.WorkOrders;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Create;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.Kits;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.OrderLines;
using CYNOTIA.Mgr.Services.OrderLines.Validation;
using CYNOTIA.Mgr.Services.OrderProcesses;
using CYNOTIA.Mgr.Services.OrderProcesses.Models;
using CYNOTIA.Mgr.Services.ProductionRuns.Core;
using CYNOTIA.Mgr.Services.Orders.Lookup;
using CYNOTIA.Mgr.Services.Orders.Lookup.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Core;
using CYNOTIA.Mgr.Services.SalesOrders.Core.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Create;
using CYNOTIA.Mgr.Services.SalesOrders.Create.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Update;
using CYNOTIA.Mgr.Services.SalesOrders.Update.Models;
using CYNOTIA.Mgr.Services.WorkOrders.Core;
using CYNOTIA.Mgr.Services.WorkOrders.Create;
using CYNOTIA.Mgr.Services.WorkOrders.Create.Models;
using CYNOTIA.Mgr.Services.WorkOrders.Update;
using CYNOTIA.Mgr.Services.WorkOrders.Update.Models;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Orders;

/// <summary>
/// J29–J31 on the SQLite stand-in, through the services as a caller builds them. Nothing on these
/// paths needs SQL Server (no SQL view, stored procedure or Dapper text).
/// </summary>
public class OrderTests
{
    /// <summary>
    /// The context is registered as an instance singleton, so every service resolved here works on
    /// the same tracked context the test queries. The provider does not dispose an instance handed
    /// to it this way, so the test's own using still owns the context.
    /// </summary>
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ctx);
        services.AddLogging();
        // BuildServiceProvider is called without scope validation, so the tests can resolve these
        // scoped services and mediator handlers straight from the root provider.
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddScoped<IOrderFulfillmentService, OrderFulfillmentService>(); // for the built fulfillment status handler
        // for the built production run status handler, which the work order's run event reaches
        services.AddScoped<IProductionRunService, ProductionRunService>();
        services.AddScoped<IAssemblyConsolidationService, AssemblyConsolidationService>();
        services.AddScoped<IAssemblyConsolidationCreateService, AssemblyConsolidationCreateService>();
        services.AddScoped<IAppSettingsService, AppSettingsService>();
        services.AddScoped<IClientService, ClientService>();
        services.AddScoped<IOrderProcessService, OrderProcessService>();
        services.AddScoped<ILocationService, LocationService>();
        services.AddScoped<IInventoryService, InventoryService>();
        services.AddScoped<IItemBomService, ItemBomService>();
        services.AddScoped<IResolveBomService, ResolveBomService>();
        services.AddScoped<IBundleExpansionService, BundleExpansionService>();
        services.AddScoped<IKitExpansionService, KitExpansionService>();
        services.AddScoped<IOrderLineInvariantValidator, OrderLineInvariantValidator>();
        services.AddScoped<IItemOrderLineFactory, ItemOrderLineFactory>();
        services.AddScoped<ISalesOrderService, SalesOrderService>();
        services.AddScoped<ISalesOrderCreateService, SalesOrderCreateService>();
        services.AddScoped<ISalesOrderUpdateService, SalesOrderUpdateService>();
        services.AddScoped<IOrderLookupService, OrderLookupService>();
        services.AddScoped<IWorkOrderService, WorkOrderService>();
        services.AddScoped<IWorkOrderCreateService, WorkOrderCreateService>();
        services.AddScoped<IWorkOrderUpdateService, WorkOrderUpdateService>();
        services.AddPickTicketBatchService();
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Holds the seeded entities so the tests can read their Ids once SaveChangesAsync has assigned
    /// them.
    /// </summary>
    private sealed record Seed(ItemMaster Sku1, ItemMaster Sku2, ItemMaster Kit, FulfillableOrderProcess Fp, WorkOrderProcess Wp, Facility Plant);

    /// <summary>App settings, two plain items, a kit item with an active BOM version of two components,
    /// a fulfillable and a work order process (the fulfillable one the default), and a facility.</summary>
    private static async Task<Seed> SeedAsync(ManagerContext ctx)
    {
        var pick = new PickingProcess { Name = "Pick" };
        var fp = new FulfillableOrderProcess { Name = "FP", Description = "", BgColor = "", FgColor = "", PickingProcess = pick, PackingProcess = new PackingProcess { Name = "Pack" } };
        var wp = new WorkOrderProcess { Name = "WP", Description = "", BgColor = "", FgColor = "", PickingProcess = pick };
        var sku1 = new ItemMaster { ItemNumber = "SKU1" };
        var sku2 = new ItemMaster { ItemNumber = "SKU2" };
        var kit = new ItemMaster { ItemNumber = "KIT", FulfillmentType = FulfillmentType.Kit };
        // The version was made effective a day back, so it is already in force when the factory
        // looks for an active version; J31 later retires it to break that.
        var version = new ItemBomVersion { VersionNumber = 1, Status = ItemBomVersionStatus.Active, EffectiveFromUtc = DateTime.UtcNow.AddDays(-1), Notes = "" };
        // Each kit needs 2 of SKU1 and 1 of SKU2. J29's pick ticket total of 8 comes from this: 2
        // + 3 + 1 × (2 + 1).
        version.Components.Add(new ItemBomComponent { ItemMaster = sku1, Quantity = 2, Sequence = 1 });
        version.Components.Add(new ItemBomComponent { ItemMaster = sku2, Quantity = 1, Sequence = 2 });
        var bom = new ItemBom { ItemMaster = kit, IsActive = true };
        bom.Versions.Add(version);
        var plant = new Facility { Name = "Plant" };
        // The BOM version and its components are not listed because they are reached through bom's
        // Versions graph.
        ctx.AddRange(fp, wp, sku1, sku2, kit, bom, plant);
        await ctx.SaveChangesAsync();
        // The setting is added in a second save, after fp has been saved, so it can point at fp's
        // Id.
        ctx.AppSettings.Add(new AppSettings { TimeZone = "UTC", DefaultFulfillableOrderProcessId = fp.Id });
        await ctx.SaveChangesAsync();
        return new Seed(sku1, sku2, kit, fp, wp, plant);
    }

    /// <summary>
    /// Auto-numbering is always on here; a pick ticket is generated on create only when the caller
    /// asks for one.
    /// </summary>
    private static CreateSalesOrderConfig Config(bool pickTicket = false) => new() { AutoGenerateLineNumbersOnNull = true, AutoGeneratePickTicketOnCreate = pickTicket };

    private static CreateSalesOrderWithIds SalesOrder(string number, params CreateSalesOrderLineWithIds[] lines) => new() { OrderNumber = number, OrderLines = lines };

    /// <summary>
    /// A null lineNumber leaves the number for the service to assign when auto-numbering is on.
    /// </summary>
    private static CreateSalesOrderLineWithIds Line(int itemId, int quantity, int? lineNumber = null) => new() { ItemId = itemId, Quantity = quantity, LineNumber = lineNumber };

    [Fact]
    public async Task J29_sales_order_create_update_patch_look_up_and_delete_with_archive_reason()
    {
        using var ctx = TestDb.Create();
        // Disposed before ctx, because using declarations unwind in reverse order.
        using var sp = Build(ctx);
        var seed = await SeedAsync(ctx);
        var create = sp.GetRequiredService<ISalesOrderCreateService>();

        // by ids: a numbered line, lines numbered after it (a kit, a custom charge); a pick ticket on create
        var byIds = SalesOrder("SO-1", Line(seed.Sku1.Id, 2, 1), Line(seed.Sku2.Id, 3), Line(seed.Kit.Id, 1),
            new CreateSalesOrderLineWithIds { Kind = OrderLineKind.Custom, Description = "Fee", Amount = 1.5m, Currency = "USD", Quantity = 1 });
        // The line given number 1 keeps it, and the three unnumbered lines take 2, 3 and 4, as the
        // next assertion checks.
        var id1 = (await create.CreateAsync(byIds, Config(pickTicket: true), "tester")).Value;
        // by names, with the process named
        var byNames = new CreateSalesOrderWithNames { OrderNumber = "SO-2", OrderProcess = "FP", OrderLines = [new() { ItemNumber = "SKU2", Quantity = 4 }] };
        // The process is given by name, "FP", and the service resolves it to the seeded
        // fulfillable process.
        var id2 = (await create.CreateAsync(byNames, Config(), "tester")).Value;

        // AsNoTracking reads the rows as the services saved them rather than copies tracked by the
        // shared context.
        var so1 = ctx.SalesOrders.Include(o => o.OrderLines).Include(o => o.PickTickets).ThenInclude(pt => pt.PickTicketLines).AsNoTracking().Single(o => o.Id == id1);
        Assert.Equal([1, 2, 3, 4], so1.OrderLines.Select(l => l.LineNumber).Order());
        // The fee of 1.5 USD is stored as 150 minor units, the cents.
        Assert.Equal(150, so1.OrderLines.OfType<CustomOrderLine>().Single().AmountDelta.MinorUnits);
        // SO-1 named no process, so it took the default process from AppSettings.
        Assert.Equal((seed.Fp.Id, OrderStatus.Available), (so1.OrderProcessId!.Value, so1.Status));
        // The ticket number is the order number with "-PT-1" appended.
        Assert.Equal("SO-1-PT-1", so1.PickTickets.Single().PickTicketNumber);
        // the kit line is picked as its components: 2 + 1 per kit
        Assert.Equal(8, so1.PickTickets.Single().PickTicketLines.Sum(l => l.Quantity));
        Assert.Equal(seed.Sku2.Id, ctx.ItemOrderLines.Single(l => l.OrderId == id2).ItemMasterId);
        // Seen is shared by all tests, so the match is on id2 rather than on the event count.
        Assert.Contains(OrderEventLog.Seen, e => e is SalesOrderCreateEvent c && c.OrderId == id2);

        // full update, then a patch of one provided field
        var update = sp.GetRequiredService<ISalesOrderUpdateService>();
        // The full update is given no process, and the assertion below expects OrderProcessId to
        // be null afterwards, so the full update overwrites fields it isn't given.
        Assert.False((await update.UpdateAsync(id1, new UpdateSalesOrderWithIds { Sequence = 5, Notes = "n", ClientOrderNumber = "CUST-9" }, new(), "tester")).IsError);
        // Only "Brand" is listed, so Sequence 7 is ignored and the 5 from the full update stays.
        Assert.False((await update.PatchAsync("SO-1", "", new PatchSalesOrder { Brand = "B", Sequence = 7 }, ["Brand"])).IsError);
        var updated = ctx.SalesOrders.AsNoTracking().Single(o => o.Id == id1);
        Assert.Equal(("n", "CUST-9", 5, "B", (Guid?)null), (updated.Notes, updated.ClientOrderNumber, updated.Sequence, updated.Brand, updated.OrderProcessId));

        // look up: exact order number, prefix of the client order number, then a fuzzy "contains"
        var lookup = sp.GetRequiredService<IOrderLookupService>();
        var exact = (await lookup.LookupAsync("SO-1")).Value;
        Assert.Equal((OrderLookupTier.Exact, id1, OrderLookupMatchField.OrderNumber), (exact.Tier, exact.Matches.Single().OrderId, exact.Matches.Single().MatchField));
        // "CUST" is a prefix of the client order number "CUST-9".
        var prefix = (await lookup.LookupAsync("CUST")).Value;
        Assert.Equal((OrderLookupTier.Prefix, OrderLookupMatchField.ClientOrderNumber), (prefix.Tier, prefix.Matches.Single().MatchField));
        // "O-2" sits inside "SO-2" but is neither the whole number nor its start, so only the
        // fuzzy tier finds it.
        var fuzzy = (await lookup.LookupAsync("O-2")).Value;
        Assert.Equal((OrderLookupTier.Fuzzy, id2), (fuzzy.Tier, fuzzy.Matches.Single().OrderId));
        // A miss is not an error: the result is a value whose tier is None.
        Assert.Equal(OrderLookupTier.None, (await lookup.LookupAsync("nothing")).Value.Tier);

        // delete with an archive reason: the snapshot goes out first, then the order and everything under it goes
        var orders = sp.GetRequiredService<ISalesOrderService>();
        Assert.False((await orders.DeleteAsync([id1], SalesOrderArchiveReason.Cancelled)).IsError);
        // Picked out by id1, since earlier tests may also have queued deleting events.
        var deleting = OrderEventLog.Seen.OfType<SalesOrdersDeletingEvent>().Single(e => e.Snapshots.Any(s => s.OrderId == id1));
        // The snapshot counts ordered quantities, not exploded components: 2 + 3 + 1 (the kit) + 1
        // (the fee) = 7 over 4 lines.
        Assert.Equal((SalesOrderArchiveReason.Cancelled, true, 4, 7), (deleting.Reason, deleting.Archive, deleting.Snapshots[0].TotalLines, deleting.Snapshots[0].TotalQuantity));
        Assert.False(ctx.Orders.Any(o => o.Id == id1) || ctx.OrderLines.Any(l => l.OrderId == id1) || ctx.PickTickets.Any(pt => pt.OrderId == id1));
        // SO-2 is untouched by the delete of SO-1.
        Assert.True((await orders.OrderExistsAsync("SO-2", "")).Value);
    }

    /// <summary>
    /// One broken rule per row. The test first creates SO-1, so the duplicate order number row
    /// meets a real conflict. "WP" is the seeded work-order process.
    /// </summary>
    public static TheoryData<string, CreateSalesOrderWithNames, ErrorType> SalesOrderCreateErrors => new()
    {
        { "unknown item name", new() { OrderNumber = "N-1", OrderLines = [new() { ItemNumber = "NOPE", Quantity = 1 }] }, ErrorType.NotFound },
        { "duplicate order number", new() { OrderNumber = "SO-1", OrderLines = [new() { ItemNumber = "SKU1", Quantity = 1 }] }, ErrorType.Conflict },
        { "zero quantity", new() { OrderNumber = "N-2", OrderLines = [new() { ItemNumber = "SKU1", Quantity = 0 }] }, ErrorType.Validation },
        { "duplicate line numbers", new() { OrderNumber = "N-3", OrderLines = [new() { ItemNumber = "SKU1", Quantity = 1, LineNumber = 1 }, new() { ItemNumber = "SKU2", Quantity = 1, LineNumber = 1 }] }, ErrorType.Validation },
        { "no lines", new() { OrderNumber = "N-4" }, ErrorType.Validation },
        { "blank order number", new() { OrderNumber = " ", OrderLines = [new() { ItemNumber = "SKU1", Quantity = 1 }] }, ErrorType.Validation },
        { "unknown order process", new() { OrderNumber = "N-5", OrderProcess = "NOPE", OrderLines = [new() { ItemNumber = "SKU1", Quantity = 1 }] }, ErrorType.NotFound },
        { "work order process on a sales order", new() { OrderNumber = "N-6", OrderProcess = "WP", OrderLines = [new() { ItemNumber = "SKU1", Quantity = 1 }] }, ErrorType.Validation },
    };

    [Theory]
    [MemberData(nameof(SalesOrderCreateErrors))]
    public async Task J29_sales_order_create_rules(string rule, CreateSalesOrderWithNames data, ErrorType expected)
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var seed = await SeedAsync(ctx);
        var create = sp.GetRequiredService<ISalesOrderCreateService>();
        await create.CreateAsync(SalesOrder("SO-1", Line(seed.Sku1.Id, 1)), Config(), "tester");

        // This config asks for no pick ticket, so each rejection comes from the data rule under
        // test.
        var result = await create.CreateAsync(data, new CreateSalesOrderConfig { AutoGenerateLineNumbersOnNull = true }, "tester");

        Assert.True(result.IsError, rule);
        Assert.Equal(expected, result.FirstError.Type);
        // Only the SO-1 from the setup remains, so a rejected create writes no order.
        Assert.Equal(1, ctx.Orders.Count());
    }

    [Fact]
    public async Task J29_sales_order_line_and_header_rules()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var seed = await SeedAsync(ctx);
        var create = sp.GetRequiredService<ISalesOrderCreateService>();
        var orders = sp.GetRequiredService<ISalesOrderService>();
        // The pick ticket created here holds all 4 units, which sets the floor for the quantity
        // checks below.
        var id = (await create.CreateAsync(SalesOrder("SO-1", Line(seed.Sku1.Id, 4, 1)), Config(pickTicket: true), "tester")).Value;
        var line = ctx.ItemOrderLines.AsNoTracking().Single();

        // unknown item id and a missing line number without auto-numbering
        Assert.Equal(ErrorType.NotFound, (await create.CreateAsync(SalesOrder("SO-2", Line(999, 1)), Config(), "tester")).FirstError.Type);
        // SO-2 can be reused because the failing create above wrote nothing; this one fails only
        // because the line has no number and auto-numbering is off.
        Assert.Equal(ErrorType.Validation, (await create.CreateAsync(SalesOrder("SO-2", Line(seed.Sku1.Id, 1)), new CreateSalesOrderConfig { AutoGenerateLineNumbersOnNull = false }, "tester")).FirstError.Type);

        // a line added later takes the next number; a taken number is a conflict
        var added = (await create.CreateLineAsync("SO-1", "", new CreateSalesOrderLineWithNames { ItemNumber = "SKU2", Quantity = 1 }, "tester")).Value.Single();
        Assert.Equal(2, ctx.OrderLines.Single(l => l.Id == added).LineNumber);
        // Number 2 now belongs to the line just added, so asking for it again is a Conflict.
        Assert.Equal(ErrorType.Conflict, (await create.CreateLineAsync(id, Line(seed.Sku2.Id, 1, 2), "tester")).FirstError.Type);

        // the quantity can't drop below what is on the pick ticket, nor to zero
        Assert.Equal(ErrorType.Conflict, (await orders.UpdateOrderLineAsync(new AddOrUpdateSalesOrderLineBase { Quantity = 3 }, line.Id)).FirstError.Type);
        Assert.Equal(ErrorType.Validation, (await orders.UpdateOrderLineAsync(new AddOrUpdateSalesOrderLineBase { Quantity = 0 }, line.Id)).FirstError.Type);
        Assert.False((await orders.UpdateOrderLineAsync(new AddOrUpdateSalesOrderLineBase { Quantity = 6, Notes = "more" }, line.Id)).IsError);
        Assert.Equal(6, ctx.ItemOrderLines.AsNoTracking().Single(l => l.Id == line.Id).Quantity);

        // header commands and a patch without fields
        Assert.False((await orders.SetCustomFieldAsync(id, "red", "setCustomField2", "tester")).IsError);
        Assert.Equal("red", ctx.SalesOrders.AsNoTracking().Single().CustomField2);
        // A patch with an empty field list is rejected as Validation.
        Assert.Equal(ErrorType.Validation, (await sp.GetRequiredService<ISalesOrderUpdateService>().PatchAsync("SO-1", "", new(), [])).FirstError.Type);

        // a pick being worked on a device blocks the delete; deleting the line deletes its emptied ticket
        var ptl = ctx.PickTicketLines.Single(l => l.OrderLineId == line.Id);
        ptl.PickActive = true;
        await ctx.SaveChangesAsync();
        Assert.Equal(ErrorType.Conflict, (await orders.DeleteAsync(id)).FirstError.Type);
        ptl.PickActive = false;
        await ctx.SaveChangesAsync();
        // The ticket's only line goes with the order line, so the emptied ticket is deleted too.
        Assert.False((await orders.DeleteLineAsync(line.Id)).IsError);
        Assert.False(ctx.PickTickets.Any());
    }

    [Fact]
    public async Task J29_order_wide_pick_ticket_commands_statuses_and_events()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var seed = await SeedAsync(ctx);
        var id = (await sp.GetRequiredService<ISalesOrderCreateService>().CreateAsync(SalesOrder("SO-1", Line(seed.Sku1.Id, 2, 1)), Config(pickTicket: true), "tester")).Value;
        var orders = sp.GetRequiredService<ISalesOrderService>();
        // Re-reads without tracking on every call, so it returns the status the services saved,
        // not a stale tracked value.
        OrderStatus Status() => ctx.SalesOrders.AsNoTracking().Single().Status;

        Assert.False((await orders.HoldPickTicketsAsync(id, "tester")).IsError);
        Assert.Equal(OrderStatus.OnHold, Status());
        Assert.False((await orders.ReleasePickTicketsAsync(id, null)).IsError);
        Assert.Equal(OrderStatus.Available, Status());

        // picking both units completes the picking of the order
        var ptl = ctx.PickTicketLines.Single();
        // The pick is written directly rather than through a service, so
        // RecalculateAllStatusesAsync is what turns it into statuses. Quantity 2 equals the line's
        // 2, so the line is fully picked.
        ctx.Picks.Add(new Pick { PickTicketLineId = ptl.Id, Quantity = 2, LotId = null });
        await ctx.SaveChangesAsync();
        Assert.False((await orders.RecalculateAllStatusesAsync(id)).IsError);
        var order = ctx.SalesOrders.AsNoTracking().Include(o => o.OrderLines).Single();
        // The line becomes Picked while the order moves only to InProgress, not to Complete.
        Assert.Equal((OrderStatus.InProgress, PickStatus.Picked), (order.Status, ((ItemOrderLine)order.OrderLines[0]).PickStatus));
        Assert.NotNull(order.PickingCompletedUtc);
        Assert.Contains(OrderEventLog.Seen, e => e is SalesOrderPickedCompleteEvent p && p.OrderId == id);

        // unpicking to a location puts the stock back and resets the picks
        var location = new Location { Name = "L1", DisplayName = "L1", Facility = seed.Plant };
        ctx.Locations.Add(location);
        await ctx.SaveChangesAsync();
        Assert.False((await orders.UnpickPickTicketsToLocationAsync(id, false, location.Id, true, "tester")).IsError);
        // The 2 picked units come back as stock at L1, the ticket line records L1 as its pick
        // location, and the order returns to Available.
        Assert.Equal(2, ctx.Inventories.Single(i => i.LocationId == location.Id).Quantity);
        Assert.False(ctx.Picks.Any());
        Assert.Equal((OrderStatus.Available, location.Id), (Status(), ctx.PickTicketLines.AsNoTracking().Single().PickLocationId));
        // With the picks already reset there is nothing left to unpick, which gives NotFound.
        Assert.Equal(ErrorType.NotFound, (await orders.UnpickPickTicketsToLocationAsync(id, false, location.Id, false, "tester")).FirstError.Type);

        Assert.False((await orders.CompleteAsync(id, "tester")).IsError);
        Assert.Equal(OrderStatus.Complete, Status());
        Assert.Contains(OrderEventLog.Seen, e => e is SalesOrderCompletedEvent c && c.OrderId == id);
    }

    [Fact]
    public async Task J30_work_order_create_update_patch_kit_lines_and_delete()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var seed = await SeedAsync(ctx);
        var create = sp.GetRequiredService<IWorkOrderCreateService>();
        var workOrders = sp.GetRequiredService<IWorkOrderService>();

        // by ids: a kit line goes on a new production run; kits are not exploded on a work order's pick ticket
        var byIds = new CreateWorkOrderWithIds
        {
            OrderNumber = "WO-1", FacilityId = seed.Plant.Id, OrderProcessId = seed.Wp.Id,
            OrderLines = [new() { ItemId = seed.Kit.Id, Quantity = 3, LineNumber = 1 }],
        };
        // This one config is reused for the failing creates further down.
        var config = new CreateWorkOrderConfig { AutoGenerateLineNumbersOnNull = true, AutoGeneratePickTicketOnCreate = true, AutoGenerateProductionRunOnCreate = true };
        var id1 = (await create.CreateAsync(byIds, config, "tester")).Value;
        // The kit line records the BOM version it was built from.
        var kitLine = ctx.ItemOrderLines.AsNoTracking().Single(l => l.OrderId == id1);
        Assert.NotNull(kitLine.SourceItemBomVersionId);
        Assert.Equal(3, ctx.ProductionRunLines.Single(l => l.OrderLineId == kitLine.Id).Quantity);
        // Projects to an anonymous type in the query, then switches to LINQ to Objects for the
        // tuple, because C# expression trees cannot contain tuple literals. The ticket holds the
        // kit itself, 3 units, not its components.
        Assert.Equal((seed.Kit.Id, 3), ctx.PickTicketLines.Select(l => new { l.ItemMasterId, l.Quantity }).AsEnumerable().Select(l => (l.ItemMasterId, l.Quantity)).Single());
        Assert.Contains(OrderEventLog.Seen, e => e is WorkOrderCreatedEvent c && c.OrderId == id1);

        // by names, without a run: its kit line is open for a production run
        var byNames = new CreateWorkOrderWithNames { OrderNumber = "WO-2", Facility = "Plant", OrderProcess = "WP", OrderLines = [new() { ItemNumber = "KIT", Quantity = 2 }] };
        // No run and no pick ticket are made, so this kit line stays open.
        var id2 = (await create.CreateAsync(byNames, new CreateWorkOrderConfig { AutoGenerateLineNumbersOnNull = true }, "tester")).Value;
        // Only WO-2's line is open: WO-1's kit line is already on a production run.
        var open = await workOrders.GetAvailableKitLinesAsync(seed.Plant.Id);
        Assert.Equal(("WO-2", 2), (open.Single().OrderNumber, open.Single().OpenQuantity));

        // unknown facility name, zero quantity, a fulfillable process on a work order
        Assert.Equal(ErrorType.NotFound, (await create.CreateAsync(new CreateWorkOrderWithNames { OrderNumber = "WO-3", Facility = "Nope", OrderLines = [new() { ItemNumber = "KIT", Quantity = 1 }] }, config, "tester")).FirstError.Type);
        // The facility and process are left out, so the zero quantity is the rule this call trips.
        Assert.Equal(ErrorType.Validation, (await create.CreateAsync(new CreateWorkOrderWithNames { OrderNumber = "WO-3", OrderLines = [new() { ItemNumber = "KIT", Quantity = 0 }] }, config, "tester")).FirstError.Type);
        Assert.Equal(ErrorType.Validation, (await create.CreateAsync(new CreateWorkOrderWithNames { OrderNumber = "WO-3", OrderProcess = "FP", OrderLines = [new() { ItemNumber = "KIT", Quantity = 1 }] }, config, "tester")).FirstError.Type);

        var update = sp.GetRequiredService<IWorkOrderUpdateService>();
        Assert.False((await update.UpdateAsync("WO-2", "", new UpdateWorkOrderWithNames { Notes = "n", Facility = "Plant", OrderProcess = "WP" }, new(), "tester")).IsError);
        // Only "Barcode" is listed, so Notes keeps "n" from the full update.
        Assert.False((await update.PatchAsync("WO-2", "", new PatchWorkOrder { Barcode = "BC-2", Notes = "ignored" }, ["Barcode"])).IsError);
        var wo2 = ctx.WorkOrders.AsNoTracking().Single(o => o.Id == id2);
        Assert.Equal(("n", "BC-2", seed.Plant.Id), (wo2.Notes, wo2.Barcode, wo2.FacilityId!.Value));

        // the work order with lines on a production run stays; the other goes
        Assert.Equal(ErrorType.Conflict, (await workOrders.DeleteAsync(id1)).FirstError.Type);
        Assert.False((await workOrders.DeleteAsync("WO-2", "")).IsError);
        Assert.Equal([id1], ctx.WorkOrders.Select(o => o.Id));
    }

    [Fact]
    public async Task J31_item_order_line_factory_and_invariant_validator()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var seed = await SeedAsync(ctx);
        var factory = sp.GetRequiredService<IItemOrderLineFactory>();
        var validator = sp.GetRequiredService<IOrderLineInvariantValidator>();
        // No order with this id is saved, yet the factory and the validator both accept lines
        // built for it.
        var orderId = Guid.NewGuid();

        // The fourth argument is the quantity, as the zero-quantity rule below shows.
        var plain = (await factory.BuildAsync(seed.Sku1, orderId, 1, 2, new() { Notes = "n" })).Value;
        var kit = (await factory.BuildAsync(seed.Kit, orderId, 2, 1, new())).Value;
        // A plain item snapshots FulfillmentType.Item and takes no BOM version.
        Assert.Equal((FulfillmentType.Item, (Guid?)null, "n"), (plain.FulfillmentTypeSnapshot, plain.SourceItemBomVersionId, plain.Notes));
        Assert.Equal(ctx.ItemBomVersions.Single().Id, kit.SourceItemBomVersionId);
        Assert.False((await validator.ValidateAsync([plain, kit])).IsError);

        // rules: a zero quantity, a configuration on a plain kit, a kit item whose BOM has no active version
        Assert.Equal(ErrorType.Validation, (await factory.BuildAsync(seed.Sku1, orderId, 3, 0, new())).FirstError.Type);
        Assert.Equal("OrderLine.KitMustNotHaveConfiguration", (await factory.BuildAsync(seed.Kit, orderId, 3, 1, new() { KitConfigurationId = Guid.NewGuid() })).FirstError.Code);
        // The only version is retired, so the kit is left with no active version.
        ctx.ItemBomVersions.Single().Status = ItemBomVersionStatus.Retired;
        await ctx.SaveChangesAsync();
        Assert.Equal("OrderLine.KitRequiresSourceVersion", (await factory.BuildAsync(seed.Kit, orderId, 3, 1, new())).FirstError.Code);

        // a later catalogue change to the item's type makes the stored snapshot fail
        seed.Sku1.FulfillmentType = FulfillmentType.Bundle;
        await ctx.SaveChangesAsync();
        Assert.Equal("OrderLine.SnapshotMismatch", (await validator.ValidateAsync(plain)).FirstError.Code);
        // An empty custom line fails because it has no description.
        Assert.Equal("OrderLine.CustomDescriptionRequired", (await validator.ValidateAsync(new CustomOrderLine())).FirstError.Code);
    }

    [Fact]
    public async Task J31_order_process_create_update_and_delete()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var seed = await SeedAsync(ctx);
        var processes = sp.GetRequiredService<IOrderProcessService>();

        // Reuses FP's picking and packing processes.
        var data = new AddOrUpdateOrderProcess { Name = "FP2", Type = OrderProcessType.Fulfillable, PickingProcessId = seed.Fp.PickingProcessId, PackingProcessId = seed.Fp.PackingProcessId };
        var id = (await processes.CreateAsync(data, "tester")).Value;
        Assert.IsType<FulfillableOrderProcess>((await processes.GetOrderProcessAsync("FP2")).Value);
        // Creating the same name a second time is a Conflict.
        Assert.Equal(ErrorType.Conflict, (await processes.CreateAsync(data, "tester")).FirstError.Type);
        // A fulfillable process given only a name and a picking process is rejected as Validation.
        Assert.Equal(ErrorType.Validation, (await processes.CreateAsync(new() { Name = "X", PickingProcessId = seed.Fp.PickingProcessId }, "tester")).FirstError.Type);
        // Setting Id makes UpdateAsync target the process just created.
        data.Id = id;
        data.Description = "renamed";
        Assert.False((await processes.UpdateAsync(data, "tester")).IsError);
        // Switching a fulfillable process to the work-order type is rejected.
        data.Type = OrderProcessType.WorkOrder;
        Assert.Equal(ErrorType.Validation, (await processes.UpdateAsync(data, "tester")).FirstError.Type);
        // Group 42 is not seeded, so the assignment is NotFound.
        Assert.Equal(ErrorType.NotFound, (await processes.AssignOrderProcessToUserGroupsAsync(id, [42])).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await processes.RemoveUserGroupFromOrderProcessAsync(Guid.NewGuid())).FirstError.Type);

        // a process in use by an order stays; the default one in the settings goes and the setting is cleared
        await sp.GetRequiredService<ISalesOrderCreateService>().CreateAsync(new CreateSalesOrderWithIds { OrderNumber = "SO-1", OrderProcessId = id, OrderLines = [Line(seed.Sku1.Id, 1, 1)] }, Config(), "tester");
        Assert.Equal(ErrorType.Conflict, (await processes.DeleteAsync(id)).FirstError.Type);
        // FP has no orders here, so it can be deleted even though it is the default, and the
        // setting is then cleared.
        Assert.False((await processes.DeleteAsync(seed.Fp.Id)).IsError);
        Assert.Null(ctx.AppSettings.AsNoTracking().Single().DefaultFulfillableOrderProcessId);
    }
}

/// <summary>
/// Records the order events published through the generated mediator; tests look for their own order ids.
/// </summary>
public sealed class OrderEventLog :
    INotificationHandler<SalesOrderCreateEvent>,
    INotificationHandler<SalesOrdersDeletingEvent>,
    INotificationHandler<SalesOrderCompletedEvent>,
    INotificationHandler<SalesOrderPickedCompleteEvent>,
    INotificationHandler<WorkOrderCreatedEvent>
{
    /// <summary>
    /// Static, so entries survive whichever handler instance the mediator creates for each publish,
    /// and they pile up across every test in the run. ConcurrentQueue allows test classes running
    /// in parallel to enqueue at the same time.
    /// </summary>
    public static readonly ConcurrentQueue<INotification> Seen = new();

    public ValueTask Handle(SalesOrderCreateEvent notification, CancellationToken cancellationToken) => Record(notification);
    public ValueTask Handle(SalesOrdersDeletingEvent notification, CancellationToken cancellationToken) => Record(notification);
    public ValueTask Handle(SalesOrderCompletedEvent notification, CancellationToken cancellationToken) => Record(notification);
    public ValueTask Handle(SalesOrderPickedCompleteEvent notification, CancellationToken cancellationToken) => Record(notification);
    public ValueTask Handle(WorkOrderCreatedEvent notification, CancellationToken cancellationToken) => Record(notification);

    /// <summary>
    /// Completes synchronously, so publishing an event never waits on the log.
    /// </summary>
    private static ValueTask Record(INotification notification)
    {
        Seen.Enqueue(notification);
        return ValueTask.CompletedTask;
    }
}
