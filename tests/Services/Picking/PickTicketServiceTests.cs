/*
 * Covers PickTicketService: holding, releasing, resequencing, completing with shorts, removal from
 * a batch with and without clearing picks, line deletion, merging, cart staging, facility changes,
 * and projecting a completed ticket into its consolidation. Each test seeds order SO-1 with one
 * line of 5 x SKU1 and two tickets of 2 made by IPickTicketCreateService. It then calls the
 * service resolved from a container that also holds batch creation and what the mediator's
 * handlers need. Results are read back with AsNoTracking or fresh queries.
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
using CYNOTIA.Mgr.Services.PickTickets.Core;
using CYNOTIA.Mgr.Services.PickTickets.Core.Models;
using CYNOTIA.Mgr.Services.PickTickets.Create;
using CYNOTIA.Mgr.Services.PickTickets.Create.Models;
using CYNOTIA.Mgr.Services.PrintJobs;
using CYNOTIA.Mgr.Services.Tags;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Picking;

/// <summary>
/// J37, PickTicketService, on the SQLite stand-in, including RemoveFromBatchAsync and
/// ChangeFacilityAsync, which reset picks. Nothing on these paths needs SQL Server.
/// </summary>
public class PickTicketServiceTests
{
    /// <summary>
    /// PickTicketService and its dependencies are registered explicitly. AddPickTicketBatchService
    /// then uses TryAdd, so it adds only what is still missing, including the sales-order services.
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
        services.AddScoped<IPrintJobService, PrintJobService>();
        services.AddScoped<IOrderLineCapacityService, OrderLineCapacityService>();
        services.AddScoped<IPickTicketLineService, PickTicketLineService>();
        services.AddScoped<IPickTicketCreateService, PickTicketCreateService>();
        services.AddScoped<IPickTicketService, PickTicketService>();
        services.AddScoped<IPickTicketBatchCreateService, PickTicketBatchCreateService>();
        services.AddPickTicketBatchService();
        return services.BuildServiceProvider();
    }

    /// <summary>A sales order SO-1 with line 1 of 5 x SKU1 and two pick tickets of 2 on it.</summary>
    private static async Task<(Guid T1, Guid T2)> SeedAsync(ManagerContext ctx, IServiceProvider sp)
    {
        // Unused string fields on the order are given empty strings so the direct save has a value
        // for each.
        var order = new SalesOrder
        {
            OrderNumber = "SO-1", ClientOrderNumber = "", Notes = "", ExternalId = "", ExternalSystem = "",
            Barcode = "", CustomField1 = "", CustomField2 = "", CustomField3 = "", CustomField4 = "",
        };
        // Two tickets of 2 take 4 of the 5 units, leaving 1 unassigned.
        order.OrderLines.Add(new ItemOrderLine { LineNumber = 1, Quantity = 5, ItemMaster = new ItemMaster { ItemNumber = "SKU1" } });
        ctx.Orders.Add(order);
        await ctx.SaveChangesAsync();
        var create = sp.GetRequiredService<IPickTicketCreateService>();
        // The line id is read after the save, and the Ticket factory below captures it.
        var lineId = ctx.ItemOrderLines.Single().Id;
        // Each call builds a new request, so the two creates don't share one object.
        CreatePickTicketWithIds Ticket() => new() { OrderId = order.Id, PickTicketLines = [new() { LineId = lineId, Quantity = 2 }] };
        // t1 is created before t2, so t2 is the second ticket on SO-1.
        return ((await create.CreateAsync(Ticket(), new CreatePickTicketConfig(), "tester")).Value,
                (await create.CreateAsync(Ticket(), new CreatePickTicketConfig(), "tester")).Value);
    }

    [Fact]
    public async Task J37_holds_releases_completes_and_deletes_pick_tickets()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (t1, t2) = await SeedAsync(ctx, sp);
        var service = sp.GetRequiredService<IPickTicketService>();
        // Each call is a fresh untracked read, so it sees the status the last service call saved.
        PickTicketStatus Status(Guid id) => ctx.PickTickets.AsNoTracking().Single(pt => pt.Id == id).Status;

        // With two tickets on SO-1, the second ticket number exists.
        Assert.True((await service.PickTicketExistsAsync("SO-1-PT-2")).Value);
        Assert.False((await service.HoldAsync(t1, "tester")).IsError);
        Assert.Equal(PickTicketStatus.OnHold, Status(t1));
        Assert.Equal([t2], (await service.ReleaseAsync([t1, t2], "tester")).Value); // t2 was not on hold: skipped
        // t1, which was on hold, is back to Available after the release.
        Assert.Equal(PickTicketStatus.Available, Status(t1));
        Assert.False((await service.ChangeSequenceAsync(t1, 4)).IsError);
        Assert.Equal(4, ctx.PickTickets.AsNoTracking().Single(pt => pt.Id == t1).Sequence);

        // a pick of 1 on t1: recalculated to InProgress with the line PartiallyPicked; completing
        // keeps the picked quantity and records a short of 1
        var line = ctx.PickTicketLines.Single(l => l.PickTicketId == t1);
        ctx.Picks.Add(new Pick { PickTicketLineId = line.Id, Quantity = 1, LpnNumber = "" });
        await ctx.SaveChangesAsync();
        // Worked: a pick of 1 on a line of 2 gives PartiallyPicked and an InProgress ticket.
        Assert.False((await service.RecalculateAllStatusesAsync(t1)).IsError);
        Assert.Equal((PickTicketStatus.InProgress, PickStatus.PartiallyPicked), (Status(t1), ctx.PickTicketLines.AsNoTracking().Single(l => l.Id == line.Id).PickStatus));
        Assert.False((await service.CompletePickTicketAsync(t1, "tester")).IsError);
        // Worked: the line quantity drops from 2 to the picked 1, and the short holds 2 - 1 = 1.
        Assert.Equal(1, ctx.PickTicketLines.AsNoTracking().Single(l => l.Id == line.Id).Quantity);
        Assert.Equal(1, ctx.PickTicketLineShortsPerformed.Single().ShortedQuantity);

        // t2 in a batch: taken out with its picks intact, then deleted through its only line
        var batchId = (await sp.GetRequiredService<IPickTicketBatchCreateService>().CreateAsync(new CreatePickTicketBatchWithIds { PickTicketIds = [t2] }, "tester")).Value;
        // This variant only clears BatchId. RemoveFromBatchAsync, in a later test, also deletes
        // the ticket's picks.
        Assert.False((await service.RemoveFromBatchWithPicksIntact(t2, "tester")).IsError);
        Assert.Null(ctx.PickTickets.AsNoTracking().Single(pt => pt.Id == t2).BatchId);
        // Deleting the ticket's only line also removes the ticket itself.
        Assert.False((await service.DeleteLineAsync(ctx.PickTicketLines.Single(l => l.PickTicketId == t2).Id, "tester")).IsError);
        Assert.False(ctx.PickTickets.Any(pt => pt.Id == t2));
        // The batch id only needs to be non-empty to show that creation succeeded.
        Assert.NotEqual(Guid.Empty, batchId);
    }

    [Fact]
    public async Task J37_pick_ticket_service_errors()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (t1, t2) = await SeedAsync(ctx, sp);
        var service = sp.GetRequiredService<IPickTicketService>();

        // A user string of one space is refused.
        Assert.Equal("General.Validation", (await service.HoldAsync(t1, " ")).FirstError.Code);
        Assert.Equal("General.NotFound", (await service.HoldAsync(Guid.NewGuid(), "tester")).FirstError.Code);
        // One unknown id in the list fails the whole call with NotFound, even though t1 exists.
        Assert.Equal("General.NotFound", (await service.RecalculateAllStatusesForPickTicketsAsync([t1, Guid.NewGuid()])).FirstError.Code);
        Assert.Equal("General.NotFound", (await service.DeleteLineAsync(Guid.NewGuid())).FirstError.Code);
        // A ticket can't be merged into itself.
        Assert.Equal("General.Validation", (await service.MergePickTicketsAsync(new MergePickTicketsWithIds { SourceId = t1, DestinationId = t1 }, "tester")).FirstError.Code);

        // a line active on a device blocks hold and delete
        var line = ctx.PickTicketLines.Single(l => l.PickTicketId == t2);
        // A line active on a device makes hold and delete return Conflict, not Validation.
        line.PickActive = true;
        await ctx.SaveChangesAsync();
        Assert.Equal("General.Conflict", (await service.HoldAsync(t2, "tester")).FirstError.Code);
        Assert.Equal("General.Conflict", (await service.DeleteAsync(t2)).FirstError.Code);
    }

    [Fact]
    public async Task J37_merges_two_pick_tickets_of_one_order()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (t1, t2) = await SeedAsync(ctx, sp);
        // t1 also holds a line of a second order line (3 x SKU2), which no line of t2 matches
        var order = ctx.Orders.Single();
        // The second order line is reached through the new ticket line's navigation, so it is
        // saved along with it.
        var sku2 = new ItemOrderLine { OrderId = order.Id, LineNumber = 2, Quantity = 3, ItemMaster = new ItemMaster { ItemNumber = "SKU2" } };
        ctx.PickTicketLines.Add(new PickTicketLine { PickTicketId = t1, OrderLine = sku2, ItemMaster = sku2.ItemMaster, LineNumber = 2, Quantity = 3 });
        await ctx.SaveChangesAsync();
        var data = new MergePickTicketsWithIds { SourceId = t1, DestinationId = t2, OverrideFields = ["Notes"], OverrideLineFields = ["PickLocationId"] };

        var merged = await sp.GetRequiredService<IPickTicketService>().MergePickTicketsAsync(data, "tester");

        // The error description is the assertion message, so a failed merge reports why.
        Assert.False(merged.IsError, merged.IsError ? merged.FirstError.Description : null);
        // Worked: t2's SKU1 line of 2 takes t1's 2 and becomes 4, and t1's SKU2 line of 3 moves
        // over unchanged. Both now belong to t2. Ordering by LineNumber fixes the order of the
        // tuples.
        Assert.Equal([(t2, "SKU1", 4), (t2, "SKU2", 3)], ctx.PickTicketLines.AsNoTracking().OrderBy(l => l.LineNumber).Select(l => ValueTuple.Create(l.PickTicketId, l.ItemMaster.ItemNumber, l.Quantity)).ToList());
        // The source ticket, now emptied, is deleted.
        Assert.False(ctx.PickTickets.Any(pt => pt.Id == t1));
    }

    [Fact]
    public async Task J37_staging_onto_a_cart_that_holds_lines_is_refused()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (t1, t2) = await SeedAsync(ctx, sp);
        var cart = new Cart { Label = "CART-2", StagingLocation = "" };
        ctx.Carts.Add(cart);
        // CART-2 already holds t2's line, and t1 gets a pick to stage, so staging t1 onto that
        // cart is expected to conflict.
        ctx.PickTicketLines.Single(l => l.PickTicketId == t2).CurrentCart = cart;
        ctx.Picks.Add(new Pick { PickTicketLineId = ctx.PickTicketLines.Single(l => l.PickTicketId == t1).Id, Quantity = 1, LpnNumber = "" });
        await ctx.SaveChangesAsync();

        var staged = await sp.GetRequiredService<IPickTicketService>().StagePicksToCartAsync(t1, cart.Id, false, "tester");

        // Mapping success to "accepted" means a wrongly accepted staging fails this equality with
        // a readable value instead of throwing on FirstError.
        Assert.Equal("General.Conflict", staged.IsError ? staged.FirstError.Code : "accepted");
    }

    [Fact]
    public async Task J40_completing_a_pick_ticket_projects_it_into_its_consolidation()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (t1, _) = await SeedAsync(ctx, sp);
        var ticket = ctx.PickTickets.Include(pt => pt.PickTicketLines).Single(pt => pt.Id == t1);
        // t1 gets a consolidation to project into, saved together with a full pick of 2.
        ticket.PickTicketConsolidation = new FulfillableConsolidation { OrderId = ticket.OrderId, ConsolidationNumber = 1, PickTicketConsolidationNumber = "C1", Notes = "" };
        ctx.Picks.Add(new Pick { PickTicketLineId = ticket.PickTicketLines.Single().Id, Quantity = 2, LpnNumber = "" });
        await ctx.SaveChangesAsync();

        // Completion goes through the mediator, whose projection handler writes the consolidation
        // line.
        Assert.False((await sp.GetRequiredService<IPickTicketService>().CompletePickTicketAsync(t1, "tester")).IsError);

        // The projected line carries the full picked quantity of 2.
        Assert.Equal(2, ctx.FulfillableConsolidationLines.AsNoTracking().Single().Quantity);
    }

    [Fact]
    public async Task J37_removing_a_pick_ticket_from_its_batch_resets_its_picks()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (t1, _) = await SeedAsync(ctx, sp);
        // The batch result isn't checked. It only needs to contain t1.
        await sp.GetRequiredService<IPickTicketBatchCreateService>().CreateAsync(new CreatePickTicketBatchWithIds { PickTicketIds = [t1] }, "tester");
        ctx.Picks.Add(new Pick { PickTicketLineId = ctx.PickTicketLines.Single(l => l.PickTicketId == t1).Id, Quantity = 1, LpnNumber = "" });
        await ctx.SaveChangesAsync();

        // Removing the ticket from its batch clears BatchId and also deletes the ticket's pick.
        Assert.False((await sp.GetRequiredService<IPickTicketService>().RemoveFromBatchAsync(t1, "tester")).IsError);

        Assert.Null(ctx.PickTickets.AsNoTracking().Single(pt => pt.Id == t1).BatchId);
        Assert.Empty(ctx.Picks.AsNoTracking());
    }

    [Fact]
    public async Task J37_changing_the_facility_of_a_pick_ticket_clears_its_pick_locations()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (t1, _) = await SeedAsync(ctx, sp);
        var north = new Facility { Name = "North" };
        ctx.Facilities.Add(north);
        // The line's pick location is in a second facility, South, which differs from the North
        // target.
        ctx.PickTicketLines.Single(l => l.PickTicketId == t1).PickLocation = new Location { Name = "A-01", DisplayName = "A-01", Facility = new Facility { Name = "South" } };
        await ctx.SaveChangesAsync();
        var service = sp.GetRequiredService<IPickTicketService>();

        var unknown = await service.ChangeFacilityAsync(t1, Guid.NewGuid(), "tester");
        // An unknown facility id returns NotFound with the description "Can't find facility."
        Assert.Equal(("General.NotFound", "Can't find facility."), (unknown.FirstError.Code, unknown.FirstError.Description));
        Assert.False((await service.ChangeFacilityAsync(t1, north.Id, "tester")).IsError);

        Assert.Equal(north.Id, ctx.PickTickets.AsNoTracking().Single(pt => pt.Id == t1).FacilityId);
        // Moving the ticket to North sets its FacilityId and clears the line's PickLocationId.
        Assert.Null(ctx.PickTicketLines.AsNoTracking().Single(l => l.PickTicketId == t1).PickLocationId);
    }
}
