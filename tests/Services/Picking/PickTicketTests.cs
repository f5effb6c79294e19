/*
 * Exercises pick ticket creation, full update, patching, line capacity, pick resets and batching,
 * with each test on a fresh test database. Each test seeds one sales order through SeedOrderAsync
 * and resolves services from a provider that Build makes over that same context. It then checks
 * both the returned ErrorOr results and the rows read back from the context. Ticket and LineId
 * turn saved order lines into the id-based create model, so they can only run after the seed has
 * been saved. Failures are identified by the first error's code, such as "General.Validation",
 * "General.NotFound" or "General.Conflict".
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.Kits;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.PickTicketBatches.Create;
using CYNOTIA.Mgr.Services.PickTicketBatches.Create.Models;
using CYNOTIA.Mgr.Services.PickTicketLines;
using CYNOTIA.Mgr.Services.PickTicketLines.Models;
using CYNOTIA.Mgr.Services.PickTickets.Create;
using CYNOTIA.Mgr.Services.PickTickets.Create.Models;
using CYNOTIA.Mgr.Services.PickTickets.Reporting;
using CYNOTIA.Mgr.Services.PickTickets.Reporting.Models;
using CYNOTIA.Mgr.Services.PickTickets.Update;
using CYNOTIA.Mgr.Services.PickTickets.Update.Models;
using CYNOTIA.Mgr.Services.Tags;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Picking;

/// <summary>
/// J37–J39 on the SQLite stand-in, through the services as a caller builds them.
/// Needs SQL Server (not run here): IPickTicketBatchReportingService reads the SQL view
/// PickTicketBatchBuildView.
/// </summary>
public class PickTicketTests
{
    /// <summary>
    /// Builds a provider in which all the services share the test's one ManagerContext. The context
    /// is registered as a singleton and the mediator uses the scoped lifetime of the services
    /// around it. Because the context is shared, a test can read the services' writes straight from
    /// ctx without opening another context.
    /// </summary>
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ctx);
        services.AddLogging();
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddScoped<IOrderFulfillmentService, OrderFulfillmentService>();
        services.AddScoped<IAppSettingsService, AppSettingsService>();
        services.AddScoped<ILocationService, LocationService>();
        services.AddScoped<IInventoryService, InventoryService>();
        services.AddScoped<IItemBomService, ItemBomService>();
        services.AddScoped<IResolveBomService, ResolveBomService>();
        services.AddScoped<IBundleExpansionService, BundleExpansionService>();
        services.AddScoped<IKitExpansionService, KitExpansionService>();
        services.AddScoped<ITagService, TagService>();
        services.AddScoped<IOrderLineCapacityService, OrderLineCapacityService>();
        services.AddScoped<IPickTicketLineService, PickTicketLineService>();
        services.AddScoped<IPickTicketCreateService, PickTicketCreateService>();
        services.AddScoped<IPickTicketUpdateService, PickTicketUpdateService>();
        services.AddScoped<IPickTicketReportingService, PickTicketReportingService>();
        services.AddScoped<IPickTicketBatchCreateService, PickTicketBatchCreateService>();
        services.AddPickTicketBatchService();
        return services.BuildServiceProvider();
    }

    /// <summary>A sales order SO-1 on a process with a picking process: line 1 of 5 x SKU1, line 2 of 3 x SKU2.</summary>
    private static async Task<SalesOrder> SeedOrderAsync(ManagerContext ctx)
    {
        // J37 expects a ticket to copy Sequence 7 and "order note" from this order. The nested
        // process graph gives the ticket its PickingProcessId.
        var order = new SalesOrder
        {
            OrderNumber = "SO-1", ClientOrderNumber = "", Notes = "order note", ExternalId = "", ExternalSystem = "",
            Barcode = "", CustomField1 = "", CustomField2 = "", CustomField3 = "", CustomField4 = "", Sequence = 7,
            OrderProcess = new FulfillableOrderProcess
            {
                Name = "FP", Description = "", BgColor = "", FgColor = "",
                PickingProcess = new PickingProcess { Name = "Pick" }, PackingProcess = new PackingProcess { Name = "Pack" },
            },
        };
        order.OrderLines.Add(new ItemOrderLine { LineNumber = 1, Quantity = 5, ItemMaster = new ItemMaster { ItemNumber = "SKU1" } });
        order.OrderLines.Add(new ItemOrderLine { LineNumber = 2, Quantity = 3, ItemMaster = new ItemMaster { ItemNumber = "SKU2" } });
        ctx.Orders.Add(order);
        // Saving assigns the ids that order.Id and LineId rely on in every test.
        await ctx.SaveChangesAsync();
        return order;
    }

    /// <summary>
    /// Looks up by line number alone with Single, which holds because each test seeds exactly one
    /// order with line numbers 1 and 2.
    /// </summary>
    private static Guid LineId(ManagerContext ctx, int lineNumber) => ctx.ItemOrderLines.Single(l => l.LineNumber == lineNumber).Id;

    /// <summary>
    /// With no line tuples this yields a ticket with an empty line list, which the error test
    /// expects to be rejected as "General.Validation".
    /// </summary>
    private static CreatePickTicketWithIds Ticket(Guid orderId, params (Guid LineId, int Quantity)[] lines) =>
        new() { OrderId = orderId, PickTicketLines = lines.Select(l => new CreatePickTicketLineWithIds { LineId = l.LineId, Quantity = l.Quantity }).ToList() };

    [Fact]
    public async Task J37_creates_a_pick_ticket_from_a_sales_order_then_updates_and_patches_it()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var order = await SeedOrderAsync(ctx);
        var create = sp.GetRequiredService<IPickTicketCreateService>();

        // The result's Value is the new ticket's id. Default config means no hold.
        var id = (await create.CreateAsync(Ticket(order.Id, (LineId(ctx, 1), 3)), new CreatePickTicketConfig(), "tester")).Value;

        var ticket = ctx.PickTickets.Include(pt => pt.PickTicketLines).Single(pt => pt.Id == id);
        // The ticket number is built from the order number: the first ticket of SO-1 is
        // "SO-1-PT-1" and the next is "SO-1-PT-2". The status is Available when not on hold.
        Assert.Equal(("SO-1-PT-1", PickTicketStatus.Available, 7, "order note"), (ticket.PickTicketNumber, ticket.Status, ticket.Sequence, ticket.Notes));
        Assert.Equal(order.OrderProcess!.PickingProcessId, ticket.PickingProcessId);
        Assert.Equal(3, ticket.PickTicketLines.Single().Quantity);

        // by names, on hold: the next ticket number; the line keeps the order line's lot
        var lot = new Lot { LotNumber = "L1" };
        ctx.ItemOrderLines.Single(l => l.LineNumber == 2).Lot = lot;
        await ctx.SaveChangesAsync();
        var named = new CreatePickTicketWithNames { OrderNumber = "SO-1", PickTicketLines = [new() { LineNumber = 2, Quantity = 1 }] };
        // Creates by order and line numbers instead of ids. OnHold = true makes the status OnHold
        // instead of Available.
        var id2 = (await create.CreateAsync(named, new CreatePickTicketConfig { OnHold = true }, "tester")).Value;
        Assert.Equal(("SO-1-PT-2", PickTicketStatus.OnHold), ctx.PickTickets.Where(pt => pt.Id == id2).Select(pt => ValueTuple.Create(pt.PickTicketNumber, pt.Status)).Single());
        // AsNoTracking reads the saved row instead of an entity already tracked by ctx.
        Assert.Equal(lot.Id, ctx.PickTicketLines.AsNoTracking().Single(l => l.PickTicketId == id2).LotId);

        // full update replacing the lines: line 1 to 5, line 2 added; then a patch of the notes
        var update = sp.GetRequiredService<IPickTicketUpdateService>();
        var data = new UpdatePickTicketWithNames { Notes = "updated", PickTicketLines = [new() { LineNumber = 1, Quantity = 5 }, new() { LineNumber = 2, Quantity = 2 }] };
        Assert.False((await update.UpdateAsync("SO-1-PT-1", data, new UpdatePickTicketConfig { ReplaceLines = true }, "tester")).IsError);
        Assert.Equal([5, 2], ctx.PickTicketLines.AsNoTracking().Where(l => l.PickTicketId == id).OrderBy(l => l.LineNumber).Select(l => l.Quantity).ToList());
        // The name list says which PatchPickTicket properties to apply. Only Notes is named here.
        Assert.False((await update.PatchAsync("SO-1-PT-1", new PatchPickTicket { Notes = "patched" }, [nameof(PatchPickTicket.Notes)])).IsError);
        Assert.Equal("patched", ctx.PickTickets.AsNoTracking().Single(pt => pt.Id == id).Notes);

        // short pick summary: one short of 2 on line 1
        ctx.PickTicketLineShorts.Add(new PickTicketLineShort { OrderLineId = LineId(ctx, 1), ShortsPerformed = [new() { ShortedQuantity = 2, PickTicketNumber = "SO-1-PT-1" }] });
        await ctx.SaveChangesAsync();
        var summary = (await sp.GetRequiredService<IPickTicketReportingService>().GetShortPickSummaryAsync(new ReportShortPickSummaryFormData())).Value;
        // The summary rolls shorts up per item: SKU1 with 2 shorted across 1 pick ticket.
        Assert.Equal(("SKU1", 2, 1), (summary.Single().ItemNumber, summary.Single().ShortedQuantity, summary.Single().PickTicketCount));
    }

    [Fact]
    public async Task J37_pick_ticket_create_and_update_errors()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var order = await SeedOrderAsync(ctx);
        var create = sp.GetRequiredService<IPickTicketCreateService>();
        var update = sp.GetRequiredService<IPickTicketUpdateService>();
        var config = new CreatePickTicketConfig();

        // A user name of only whitespace is rejected as a validation error.
        Assert.Equal("General.Validation", (await create.CreateAsync(Ticket(order.Id, (LineId(ctx, 1), 1)), config, " ")).FirstError.Code);
        // A ticket with no lines is also a validation error.
        Assert.Equal("General.Validation", (await create.CreateAsync(Ticket(order.Id), config, "tester")).FirstError.Code);
        // An unknown order id is reported as not found.
        Assert.Equal("General.NotFound", (await create.CreateAsync(Ticket(Guid.NewGuid(), (LineId(ctx, 1), 1)), config, "tester")).FirstError.Code);
        var unknownLine = new CreatePickTicketWithNames { OrderNumber = "SO-1", PickTicketLines = [new() { LineNumber = 9, Quantity = 1 }] };
        // Line number 9 is not on SO-1, so the line lookup fails as not found.
        Assert.Equal("General.NotFound", (await create.CreateAsync(unknownLine, config, "tester")).FirstError.Code);
        Assert.Equal("General.NotFound", (await update.UpdateAsync("nope", new UpdatePickTicketWithNames(), new UpdatePickTicketConfig(), "tester")).FirstError.Code);
        // Even for an unknown ticket number, a patch with an empty property list comes back as a
        // validation error, not as not found.
        Assert.Equal("General.Validation", (await update.PatchAsync("nope", new PatchPickTicket(), [])).FirstError.Code);
        // None of the failed calls above left a ticket behind.
        Assert.Empty(ctx.PickTickets);
    }

    [Fact]
    public async Task J38_line_capacity_of_an_order_line_is_not_exceeded()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var order = await SeedOrderAsync(ctx);
        var create = sp.GetRequiredService<IPickTicketCreateService>();
        var lines = sp.GetRequiredService<IPickTicketLineService>();
        var capacity = sp.GetRequiredService<IOrderLineCapacityService>();
        var config = new CreatePickTicketConfig();

        var id = (await create.CreateAsync(Ticket(order.Id, (LineId(ctx, 1), 4)), config, "tester")).Value;
        // For a plain item line the capacity reports the order line quantity, 5, and IsExploded
        // false.
        Assert.Equal((5, false), ((await capacity.GetAsync(LineId(ctx, 1))).Value.LineQuantity, (await capacity.GetAsync(LineId(ctx, 1))).Value.IsExploded));

        // 4 of 5 on a ticket: a second ticket for 2 exceeds, for 1 fits
        Assert.Equal("General.Validation", (await create.CreateAsync(Ticket(order.Id, (LineId(ctx, 1), 2)), config, "tester")).FirstError.Code);
        Assert.False((await create.CreateAsync(Ticket(order.Id, (LineId(ctx, 1), 1)), config, "tester")).IsError);

        // adding line 2 to the first ticket: 4 of 3 exceeds, 3 fits; the line update is held to the same capacity
        Assert.Equal("General.Validation", (await lines.CreateAsync(id, new CreatePickTicketLine { LineId = LineId(ctx, 2), Quantity = 4 })).FirstError.Code);
        var lineId = (await lines.CreateAsync(id, new CreatePickTicketLine { LineId = LineId(ctx, 2), Quantity = 3 })).Value;
        // Updating the line's quantity is checked against capacity too: 4 of 3 fails, and 2 passes
        // together with the notes change.
        Assert.Equal("General.Validation", (await lines.UpdateAsync(new UpdatePickTicketLine { Id = lineId, Quantity = 4 })).FirstError.Code);
        Assert.False((await lines.UpdateAsync(new UpdatePickTicketLine { Id = lineId, Quantity = 2, Notes = "n" })).IsError);

        // open quantity per item, then the line deleted
        Assert.Equal(2, await lines.GetTotalOpenPickTicketLineQtyForItemAsync(ctx.ItemMasters.Single(i => i.ItemNumber == "SKU2").Id, true));
        Assert.False((await lines.DeleteAsync(lineId)).IsError);
        // Once the line is gone, a second delete reports not found.
        Assert.Equal("General.NotFound", (await lines.DeleteAsync(lineId)).FirstError.Code);
        Assert.Equal("General.NotFound", (await capacity.GetAsync(Guid.NewGuid())).FirstError.Code);
    }

    [Fact]
    public async Task J38_resets_the_picks_of_a_line_and_restores_its_shorts()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var order = await SeedOrderAsync(ctx);
        var lines = sp.GetRequiredService<IPickTicketLineService>();
        var id = (await sp.GetRequiredService<IPickTicketCreateService>().CreateAsync(Ticket(order.Id, (LineId(ctx, 1), 4)), new CreatePickTicketConfig(), "tester")).Value;
        var line = ctx.PickTicketLines.Single(l => l.PickTicketId == id);

        // 3 picked and 1 shorted: the reset takes the picks and the short away and gives the 1 back to the line
        line.PickStatus = PickStatus.PickedWithShortPicks;
        ctx.Picks.Add(new Pick { PickTicketLineId = line.Id, Quantity = 3 });
        ctx.PickTicketLineShorts.Add(new PickTicketLineShort { OrderLineId = LineId(ctx, 1), ShortsPerformed = [new() { ShortedQuantity = 1, PickTicketNumber = "SO-1-PT-1", PickTicketLineId = line.Id }] });
        await ctx.SaveChangesAsync();

        // A blank user fails validation and an unknown line id fails as not found, before the real
        // reset below.
        Assert.Equal("General.Validation", (await lines.ResetPicksAsync(line.Id, " ")).FirstError.Code);
        Assert.Equal("General.NotFound", (await lines.ResetPicksAsync(Guid.NewGuid(), "tester")).FirstError.Code);
        Assert.False((await lines.ResetPicksAsync(line.Id, "tester")).IsError);
        var reset = ctx.PickTicketLines.AsNoTracking().Single(l => l.Id == line.Id);
        // The quantity after the reset is 5: the original 4 plus the shorted 1 given back. Every
        // Pick and performed short row is removed.
        Assert.Equal((PickStatus.NotPicked, 5, 0, 0), (reset.PickStatus, reset.Quantity, ctx.Picks.Count(), ctx.PickTicketLineShortsPerformed.Count()));
        // The reset writes one ResetPicks history entry carrying the order number, the user and
        // Qty1 as the text "5".
        Assert.Equal(("SO-1-PT-1", "tester", "5"), ctx.HistoryLogs.Where(h => h.Type == HistoryLogRecordType.ResetPicks).Select(h => ValueTuple.Create(h.OrderNumber, h.User, h.Qty1)).Single());
        // nothing left to reset
        Assert.Equal("General.Validation", (await lines.ResetPicksAsync(line.Id, "tester")).FirstError.Code);
    }

    [Fact]
    public async Task J39_batches_pick_tickets_and_splits_by_batch_size()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var order = await SeedOrderAsync(ctx);
        var create = sp.GetRequiredService<IPickTicketCreateService>();
        var config = new CreatePickTicketConfig();
        var t1 = (await create.CreateAsync(Ticket(order.Id, (LineId(ctx, 1), 1)), config, "tester")).Value;
        var t2 = (await create.CreateAsync(Ticket(order.Id, (LineId(ctx, 1), 1)), config, "tester")).Value;
        var t3 = (await create.CreateAsync(Ticket(order.Id, (LineId(ctx, 2), 1)), config, "tester")).Value;
        var batches = sp.GetRequiredService<IPickTicketBatchCreateService>();

        // With no name given, the batch is named "Batch-1" and starts Available, and the ticket's
        // BatchId points at it.
        var batchId = (await batches.CreateAsync(new CreatePickTicketBatchWithNames { PickTicketNumbers = ["SO-1-PT-1"] }, "tester")).Value;
        Assert.Equal(("Batch-1", PickTicketBatchStatus.Available, batchId), ctx.PickTickets.Where(pt => pt.Id == t1).Select(pt => ValueTuple.Create(pt.Batch!.Name, pt.Batch.Status, pt.BatchId!.Value)).Single());

        // batchSize 1 splits two tickets into two batches. Each batch takes the given name with a
        // "-1", "-2" suffix, and Value is the list of batch ids.
        var split = (await batches.CreateAsync(new CreatePickTicketBatchWithIds { Name = "W", PickTicketIds = [t2, t3] }, "tester", batchSize: 1)).Value;
        Assert.Equal(["W-1", "W-2"], split.Select(b => ctx.PickTicketBatches.Single(x => x.Id == b).Name).ToList());

        // errors: a ticket already on a batch, an unknown ticket, no tickets, a taken name
        Assert.Equal("General.Conflict", (await batches.CreateAsync(new CreatePickTicketBatchWithIds { PickTicketIds = [t1] }, "tester")).FirstError.Code);
        Assert.Equal("General.NotFound", (await batches.CreateAsync(new CreatePickTicketBatchWithNames { PickTicketNumbers = ["nope"] }, "tester")).FirstError.Code);
        Assert.Equal("General.Validation", (await batches.CreateAsync(new CreatePickTicketBatchWithIds(), "tester")).FirstError.Code);
        var t4 = (await create.CreateAsync(Ticket(order.Id, (LineId(ctx, 2), 1)), config, "tester")).Value;
        // t4 is a fresh ticket, so the conflict here comes only from the name "W-1", which the
        // split above already took.
        Assert.Equal("General.Conflict", (await batches.CreateAsync(new CreatePickTicketBatchWithIds { Name = "W-1", PickTicketIds = [t4] }, "tester")).FirstError.Code);
    }
}
