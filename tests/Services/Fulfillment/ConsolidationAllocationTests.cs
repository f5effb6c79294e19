/*
 * Tests the consolidation, allocation and pick-ticket handler services against the test database.
 * Each test opens a context with TestDb.Create and wraps it in a container from Build. It seeds
 * one order through SeedPickedOrderAsync, then calls the services and asserts on the saved rows.
 * Saved state is read after ChangeTracker.Clear, with AsNoTracking, or through a context from
 * TestDb.Second, so the asserts see what was stored rather than entities the test's own context
 * still tracks. The trigger test skips the container and builds AllocationTriggerResolver directly
 * on the context.
 */
using CYNOTIA.Mgr.Dom;
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Allocation;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;
using CYNOTIA.Mgr.Services.FulfillableConsolidationLines;
using CYNOTIA.Mgr.Services.FulfillableConsolidationLines.Models;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Update;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Update.Models;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Fulfillment;

/// <summary>
/// J33 (fulfillable consolidations), J35 (allocation) and J40 (pick ticket consolidation handlers) on the
/// SQLite stand-in, through the services and the generated mediator as a caller builds them.
/// Needs SQL Server (not run here): nothing on these paths reads a SQL view, stored procedure or Dapper text.
/// </summary>
public class ConsolidationAllocationTests
{
    /// <summary>
    /// Registers the test's one context as a singleton, so every service, and any handler the
    /// generated mediator resolves, works on the same context the test seeds and inspects. The
    /// tests resolve scoped services from the root provider, so within one provider each service is
    /// created once and reused.
    /// </summary>
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ctx);
        services.AddLogging();
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddScoped<IOrderFulfillmentService, OrderFulfillmentService>();
        services.AddScoped<IFulfillableConsolidationService, FulfillableConsolidationService>();
        services.AddScoped<IAssemblyConsolidationService, AssemblyConsolidationService>();
        services.AddScoped<IFulfillableConsolidationCreateService, FulfillableConsolidationCreateService>();
        services.AddScoped<IFulfillableConsolidationUpdateService, FulfillableConsolidationUpdateService>();
        services.AddScoped<IFulfillableConsolidationLineService, FulfillableConsolidationLineService>();
        services.AddScoped<IAllocationService, AllocationService>();
        // Batch services come from this extension; the assertions below do not depend on which
        // types it adds.
        services.AddPickTicketBatchService();
        return services.BuildServiceProvider();
    }

    /// <summary>Sales order SO-1 (one line of 5, item SKU1) with pick ticket PT-1 whose line has 3 picked.</summary>
    private static async Task<(SalesOrder Order, PickTicket Ticket)> SeedPickedOrderAsync(ManagerContext ctx, int picked = 3)
    {
        // Builds the whole graph in memory: item, order with one line of 5, ticket with one line
        // of 5 pointing at both the item and the order line, and optionally one pick.
        var item = new ItemMaster { ItemNumber = "SKU1" };
        var order = new SalesOrder
        {
            OrderNumber = "SO-1", ClientOrderNumber = "", Notes = "", ExternalId = "", ExternalSystem = "",
            Barcode = "", CustomField1 = "", CustomField2 = "", CustomField3 = "", CustomField4 = "",
        };
        var orderLine = new ItemOrderLine { LineNumber = 1, Quantity = 5, ItemMaster = item };
        order.OrderLines.Add(orderLine);
        var ticket = new PickTicket { PickTicketNumber = "PT-1", Order = order, Notes = "rush" };
        var ticketLine = new PickTicketLine { LineNumber = 1, Quantity = 5, ItemMaster = item, OrderLine = orderLine, PickTicket = ticket };
        // With picked set to 0 the ticket line has no picks, which the allocation tests need so
        // that the whole line is open to allocate.
        if (picked > 0) ticketLine.Picks.Add(new Pick { Quantity = picked, LpnNumber = "" });
        // Only the ticket line is added; EF follows its navigations and inserts the item, order,
        // order line, ticket and pick in the same save.
        ctx.PickTicketLines.Add(ticketLine);
        await ctx.SaveChangesAsync();
        return (order, ticket);
    }

    [Fact]
    public async Task J33_consolidates_the_picked_lines_of_a_sales_order()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (order, ticket) = await SeedPickedOrderAsync(ctx);
        var create = sp.GetRequiredService<IFulfillableConsolidationCreateService>();

        // The second argument is an empty config; "tester" is the acting user for this and the
        // later calls.
        var id = await create.CreateAsync(new CreateFulfillableConsolidationWithIds { PickTicketIds = [ticket.Id] }, new(), "tester");

        // The message is built only on error, so a failure shows the service's own description.
        Assert.False(id.IsError, id.IsError ? id.FirstError.Description : null);
        // Clears tracked entities so that the query below loads what the create actually saved.
        ctx.ChangeTracker.Clear();
        var c = ctx.FulfillableConsolidations.Include(x => x.Lines).Include(x => x.OrderFulfillments).Single();
        // Checks three things: the number is built from the order number ("SO-1-PTC-1"), the notes
        // are copied from the ticket ("rush"), and the ticket now points at the new consolidation.
        Assert.Equal(("SO-1-PTC-1", "rush", ticket.Id), (c.PickTicketConsolidationNumber, c.Notes, ctx.PickTickets.Single(p => p.PickTicketConsolidationId == c.Id).Id));
        // The consolidation line carries the 3 picked, not the 5 ordered.
        Assert.Equal(3, c.Lines.Single().Quantity);
        Assert.Equal(("SO-1-OF-1", OrderFulfillmentStatus.Available), (c.OrderFulfillments.Single().OrderFulfillmentNumber, c.OrderFulfillments.Single().Status));
        // The open quantity for the item across consolidation lines is the same 3.
        Assert.Equal(3, await sp.GetRequiredService<IFulfillableConsolidationLineService>().GetTotalOpenLineQtyForItemAsync(c.Lines.Single().ItemMasterId));

        // packing state: a line active on a device blocks the reset and the packing process; off the device,
        // the reset removes the packs, reopens the consolidation and logs the returned quantity
        var service = sp.GetRequiredService<IFulfillableConsolidationService>();
        // The query above tracks this line again, so the pack state set here is written by the
        // SaveChangesAsync below.
        var line = (FulfillableConsolidationLine)c.Lines.Single();
        line.PackActive = true;
        line.PackStatus = PackStatus.PartiallyPacked;
        line.Packs.Add(new Pack { Quantity = 2, LpnNumber = "" });
        var packing = new PackingProcess { Name = "Pack" };
        ctx.Add(packing);
        await ctx.SaveChangesAsync();
        // While the line is active on a device, the service returns a General.Conflict error
        // instead of setting a packing process.
        Assert.Equal("General.Conflict", (await service.SetPackingProcessAsync(c.Id, packing.Id, "tester")).FirstError.Code);
        // The pack reset is refused with a validation error under the same condition.
        Assert.Equal(ErrorType.Validation, (await service.ResetPacksAsync(c.Id, "tester")).FirstError.Type);
        // Taking the consolidation off the device clears what blocked the two calls above, so both
        // succeed next.
        Assert.False((await service.RemoveFromDeviceAsync(c.Id)).IsError);
        Assert.False((await service.ResetPacksAsync(c.Id, "tester")).IsError);
        Assert.False((await service.SetPackingProcessAsync(c.Id, packing.Id, "tester")).IsError);
        // A second context reads the stored rows, which the first context's tracked copies could
        // otherwise hide.
        using var fresh = TestDb.Second(ctx);
        Assert.Equal((0, PackStatus.NotPacked, PickTicketConsolidationStatus.Available, packing.Id),
            (fresh.Packs.Count(), fresh.FulfillableConsolidationLines.Single().PackStatus, fresh.FulfillableConsolidations.Single().Status, fresh.FulfillableConsolidations.Single().PackingProcessId));
        // Qty1 is stored as text; "2" is the quantity of the one pack the reset removed.
        Assert.Equal("2", fresh.HistoryLogs.Single(h => h.Type == HistoryLogRecordType.ResetPacks).Qty1);
    }

    [Fact]
    public async Task J33_rules_create_errors_merge_hold_release_delete_complete_cancel()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (order, ticket) = await SeedPickedOrderAsync(ctx);
        // PT-2 has no lines and no picks, so a consolidation made from it gets no lines.
        var unpicked = new PickTicket { PickTicketNumber = "PT-2", OrderId = order.Id };
        ctx.PickTickets.Add(unpicked);
        await ctx.SaveChangesAsync();
        var create = sp.GetRequiredService<IFulfillableConsolidationCreateService>();
        var service = sp.GetRequiredService<IFulfillableConsolidationService>();
        // Local helper that wraps any number of ticket ids in an id-based create request.
        CreateFulfillableConsolidationWithIds Ids(params Guid[] ids) => new() { PickTicketIds = ids };

        // An empty id list is rejected before any lookup.
        Assert.Equal("FulfillableConsolidation.PickTicketIdsRequired", (await create.CreateAsync(Ids(), new(), "tester")).FirstError.Code);
        Assert.Equal("FulfillableConsolidation.PickTicketNotFound", (await create.CreateAsync(Ids(Guid.NewGuid()), new(), "tester")).FirstError.Code);
        // The name-based form finds PT-1 by number and creates the first consolidation, numbered
        // SO-1-PTC-1.
        var dst = (await create.CreateAsync(new CreateFulfillableConsolidationWithNames { PickTicketNumbers = ["PT-1"] }, new(), "tester")).Value;
        // PT-1 already belongs to that consolidation, so a second create with it is refused.
        Assert.Equal("FulfillableConsolidation.PickTicketAlreadyAttached", (await create.CreateAsync(Ids(ticket.Id), new(), "tester")).FirstError.Code);
        // nothing picked on PT-2: no lines, no event, so it stays Draft; PT-1's lines recalculated it to Available
        var src = (await create.CreateAsync(Ids(unpicked.Id), new(), "tester")).Value;
        ctx.ChangeTracker.Clear();
        Assert.Equal((PickTicketConsolidationStatus.Available, PickTicketConsolidationStatus.Draft),
            (ctx.FulfillableConsolidations.Single(c => c.Id == dst).Status, ctx.FulfillableConsolidations.Single(c => c.Id == src).Status));

        // merge by numbers: the draft's ticket moves to the destination and the draft is deleted
        var merge = new MergeFulfillableConsolidationsWithNames
        {
            OrderNumber = "SO-1", SourcePickTicketConsolidationNumber = "SO-1-PTC-2", DestinationPickTicketConsolidationNumber = "SO-1-PTC-1",
            Config = new(), OverrideFields = [], OverrideLineFields = [],
        };
        // Merges the draft SO-1-PTC-2 into SO-1-PTC-1, the numbers the two creates above produced
        // in order.
        Assert.False((await service.MergeAsync(merge, "tester")).IsError);
        ctx.ChangeTracker.Clear();
        // Both tickets now point at the destination, and the source row no longer exists.
        Assert.Equal((2, false), (ctx.PickTickets.Count(p => p.PickTicketConsolidationId == dst), ctx.FulfillableConsolidations.Any(c => c.Id == src)));
        // Merging a consolidation into itself is rejected with its own error code.
        Assert.Equal("FulfillableConsolidation.SameConsolidationCannotMerge", (await service.MergeAsync(new MergeFulfillableConsolidationsWithIds
            { SourceId = dst, DestinationId = dst, Config = new(), OverrideFields = [], OverrideLineFields = [] }, "tester")).FirstError.Code);

        // update replaces the ticket set: PT-2 off, then back on by number; with nothing picking yet the tickets
        // are reordered to the request's order and take the facility (the order needs its fulfillable process)
        var update = sp.GetRequiredService<IFulfillableConsolidationUpdateService>();
        // The update path reads the order's process, so the order gets a fulfillable one before
        // any update.
        ctx.Orders.Single(o => o.Id == order.Id).OrderProcess = NewFulfillableProcess();
        ctx.Facilities.Add(new Facility { Name = "Main", IsActive = true });
        await ctx.SaveChangesAsync();
        // The id form lists only PT-1, so PT-2 is detached from the consolidation.
        Assert.False((await update.UpdateAsync(dst, new UpdateFulfillableConsolidationWithIds { PickTicketIds = [ticket.Id], Sequence = 2 }, new(), "tester")).IsError);
        // AsNoTracking reads the stored foreign key rather than a tracked copy.
        Assert.Null(ctx.PickTickets.AsNoTracking().Single(p => p.Id == unpicked.Id).PickTicketConsolidationId);
        Assert.False((await update.UpdateAsync(dst, new UpdateFulfillableConsolidationWithNames
            { PickTicketNumbers = ["PT-2", "PT-1"], Notes = "dock 2", Facility = "Main" }, new(), "tester")).IsError);
        ctx.ChangeTracker.Clear();
        // Sequence follows the request's order, PT-2 before PT-1, and both tickets carry the named
        // facility.
        Assert.Equal(["PT-2 Main", "PT-1 Main"], ctx.PickTickets.Where(p => p.PickTicketConsolidationId == dst).OrderBy(p => p.Sequence)
            .Select(p => p.PickTicketNumber + " " + p.Facility!.Name).ToList());
        // A facility name with no match fails with Facility.NotFound.
        Assert.Equal("Facility.NotFound", (await update.UpdateAsync(dst, new UpdateFulfillableConsolidationWithNames { Facility = "Nowhere" }, new(), "tester")).FirstError.Code);

        // hold takes Available or Draft only; release takes OnHold only
        Assert.Equal([dst], (await service.HoldAsync([dst], "tester")).Value);
        // Already on hold, it is not Available or Draft, so a second hold changes nothing and
        // returns an empty list.
        Assert.Empty((await service.HoldAsync([dst], "tester")).Value);
        Assert.Equal([dst], (await service.ReleaseAsync([dst], "tester")).Value);

        // only drafts are deleted; a completed consolidation can't be cancelled
        Assert.Equal("General.Conflict", (await service.DeleteAsync(dst, "tester")).FirstError.Code);
        // Clears tracked entities so that the calls below start from the stored rows.
        ctx.ChangeTracker.Clear();
        // After completing, the consolidation is terminal, so the cancel that follows is refused.
        Assert.False((await service.CompleteAsync(dst)).IsError);
        Assert.Equal("FulfillableConsolidation.ConsolidationTerminal", (await service.CancelAsync(dst, "late")).FirstError.Code);
        // An unknown id gives NotFound rather than an exception.
        Assert.Equal("FulfillableConsolidation.NotFound", (await service.CompleteAsync(Guid.NewGuid())).FirstError.Code);
    }

    [Fact]
    public async Task J33_complete_and_cancel_decide_on_the_stored_status_not_the_one_this_scope_tracks()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (_, ticket) = await SeedPickedOrderAsync(ctx);
        // this scope keeps the created row (Draft) tracked; the recalculation stored Available
        var id = (await sp.GetRequiredService<IFulfillableConsolidationCreateService>().CreateAsync(new CreateFulfillableConsolidationWithIds { PickTicketIds = [ticket.Id] }, new(), "tester")).Value;
        // A second context with its own container completes the consolidation without this context
        // seeing the change.
        using var otherCtx = TestDb.Second(ctx);
        using var other = Build(otherCtx);
        Assert.False((await other.GetRequiredService<IFulfillableConsolidationService>().CompleteAsync(id)).IsError);

        var service = sp.GetRequiredService<IFulfillableConsolidationService>();
        // This scope still tracks the row as non-terminal, yet both calls are refused, which shows
        // the services re-read the stored status.
        Assert.Equal("FulfillableConsolidation.ConsolidationTerminal", (await service.CancelAsync(id, "late")).FirstError.Code);
        Assert.Equal("FulfillableConsolidation.ConsolidationTerminal", (await service.CompleteAsync(id)).FirstError.Code);
    }

    /// <summary>
    /// Returns a new process each call, each with its own picking and packing process, so no test
    /// shares process rows with another.
    /// </summary>
    private static FulfillableOrderProcess NewFulfillableProcess() => new()
    {
        Name = "FP", Description = "", BgColor = "", FgColor = "", PickingProcess = new PickingProcess { Name = "Pick" }, PackingProcess = new PackingProcess { Name = "Pack" },
    };

    [Fact]
    public async Task J33_update_needs_a_facility_when_the_process_says_so_and_reorders_only_before_picking()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (order, ticket) = await SeedPickedOrderAsync(ctx);
        var process = NewFulfillableProcess();
        order.OrderProcess = process;
        ctx.Facilities.Add(new Facility { Name = "Main", IsActive = true });
        await ctx.SaveChangesAsync();
        var id = (await sp.GetRequiredService<IFulfillableConsolidationCreateService>().CreateAsync(new CreateFulfillableConsolidationWithIds { PickTicketIds = [ticket.Id] }, new(), "tester")).Value;
        var update = sp.GetRequiredService<IFulfillableConsolidationUpdateService>();

        // the id form without a facility id resolves none, so a process requiring one refuses it; the named form with a facility passes
        process.RequireFacilityForFulfillableConsolidation = true;
        // InProgress marks picking as started; the asserts below rely on it to show that tickets
        // are not reordered or moved to a facility.
        ticket.Status = PickTicketStatus.InProgress;
        await ctx.SaveChangesAsync();
        // The id form carries no FacilityId, so no facility resolves and the process rule rejects
        // the update.
        Assert.Equal("OrderProcess.FacilityIsRequiredForFulfillableConsolidation",
            (await update.UpdateAsync(id, new UpdateFulfillableConsolidationWithIds { PickTicketIds = [ticket.Id] }, new(), "tester")).FirstError.Code);
        // The name form resolves "Main", so the same rule passes.
        Assert.False((await update.UpdateAsync(id, new UpdateFulfillableConsolidationWithNames { PickTicketNumbers = ["PT-1"], Facility = "Main" }, new(), "tester")).IsError);
        // picking has started, so the ticket was not reordered onto the facility
        ctx.ChangeTracker.Clear();
        // The ticket stays in the consolidation, but its FacilityId stays null because picking had
        // started.
        Assert.Equal((id, null), (ctx.PickTickets.Single().PickTicketConsolidationId, ctx.PickTickets.Single().FacilityId));
    }

    [Fact]
    public async Task J33_an_id_based_update_takes_the_facility_from_its_id()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (order, ticket) = await SeedPickedOrderAsync(ctx);
        var process = NewFulfillableProcess();
        order.OrderProcess = process;
        var facility = new Facility { Name = "Main", IsActive = true };
        ctx.Facilities.Add(facility);
        await ctx.SaveChangesAsync();
        var id = (await sp.GetRequiredService<IFulfillableConsolidationCreateService>().CreateAsync(new CreateFulfillableConsolidationWithIds { PickTicketIds = [ticket.Id] }, new(), "tester")).Value;
        process.RequireFacilityForFulfillableConsolidation = true;
        await ctx.SaveChangesAsync();

        // This time the id form passes FacilityId, which satisfies the required-facility rule.
        var updated = await sp.GetRequiredService<IFulfillableConsolidationUpdateService>().UpdateAsync(id,
            new UpdateFulfillableConsolidationWithIds { PickTicketIds = [ticket.Id], FacilityId = facility.Id }, new(), "tester");

        Assert.False(updated.IsError, updated.IsError ? updated.FirstError.Description : null);
        ctx.ChangeTracker.Clear();
        // The ticket is still not in progress, so it takes the facility from the id.
        Assert.Equal(facility.Id, ctx.PickTickets.Single().FacilityId);
    }

    [Fact]
    public async Task J40_pick_ticket_consolidation_handlers_project_and_recalculate_through_the_mediator()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (order, ticket) = await SeedPickedOrderAsync(ctx);
        // Attaches a new consolidation straight to the ticket, without the create service, so it
        // starts in Draft with no lines.
        ticket.PickTicketConsolidation = new FulfillableConsolidation { Order = order, ConsolidationNumber = 1, PickTicketConsolidationNumber = "C1", Notes = "" };
        await ctx.SaveChangesAsync();
        var publisher = sp.GetRequiredService<IPublisher>();

        // ProjectPickTicketIntoConsolidationHandler projects the picked line and opens a fulfillment; the
        // state-changed event it raises reaches PickTicketConsolidationStatusRecalculationHandler (Draft -> Available)
        await publisher.Publish(new PickTicketCompletedEvent(ticket.Id, null));
        // A fresh context shows the stored lines, fulfillments and status after both handlers.
        var c = TestDb.Second(ctx).FulfillableConsolidations.Include(x => x.Lines).Include(x => x.OrderFulfillments).Single();
        // 3 is the picked quantity from the seed; one fulfillment is opened; the status moves
        // Draft to Available.
        Assert.Equal((3, 1, PickTicketConsolidationStatus.Available), (c.Lines.Single().Quantity, c.OrderFulfillments.Count, c.Status));

        // a line emptied through the line service publishes the event again: back to Draft
        Assert.False((await sp.GetRequiredService<IFulfillableConsolidationLineService>().UpdateAsync(
            new UpdateFulfillableConsolidationLine { Id = c.Lines.Single().Id, Quantity = 0 })).IsError);
        Assert.Equal(PickTicketConsolidationStatus.Draft, TestDb.Second(ctx).FulfillableConsolidations.Single().Status);
        // A negative quantity is rejected with General.Validation before any change.
        Assert.Equal("General.Validation", (await sp.GetRequiredService<IFulfillableConsolidationLineService>().UpdateAsync(
            new UpdateFulfillableConsolidationLine { Id = c.Lines.Single().Id, Quantity = -1 })).FirstError.Code);

        // an unknown ticket is logged by the handler, nothing is thrown
        await publisher.Publish(new PickTicketCompletedEvent(Guid.NewGuid(), null));
    }

    [Fact]
    public async Task J35_allocates_inventory_to_an_order_line_splitting_what_one_location_cannot_cover()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        // Allocation starts from an unpicked line, so all 5 ordered units need a location.
        var (order, ticket) = await SeedPickedOrderAsync(ctx, picked: 0);
        // The facility is fulfillment-capable and holds one pick location, L1.
        var facility = new Facility { Name = "Main", IsActive = true, FulfillmentCapable = true };
        var location = new Location { Name = "L1", DisplayName = "L1", Facility = facility, LocType = LocationType.Pick };
        ticket.Facility = facility;
        // The auto process gets the same pair of values for every weighting.
        ticket.AllocationProcess = new AllocationInventoryAutoProcess
        {
            Name = "Auto", Description = "", OrderAge = new(1, 1), OrderShipByDeadline = new(1, 1), ItemValue = new(1, 1),
            OrderCompletion = new(1, 1), InventoryAge = new(1, 1), LotExpiration = new(1, 1), QuantityUsage = new(1, 1),
        };
        // L1 holds only 3 units of the item, fewer than the line's 5.
        ctx.Inventories.Add(new Inventory { ItemMasterId = ctx.ItemMasters.Single().Id, Quantity = 3, Location = location });
        await ctx.SaveChangesAsync();
        var allocation = sp.GetRequiredService<IAllocationService>();

        // partial allocation: 3 of the 5 at L1, the other 2 split onto a new open line
        var first = (await allocation.AllocatePickTicketAsync(ticket.Id, false, "tester")).Value;
        // One inventory allocation and one split: 5 ordered minus 3 available leaves 2 on a new
        // line.
        Assert.Equal((1, 1), (first.SuccessfulInventoryAllocationCount, first.SplitLineCount));
        var lines = ctx.PickTicketLines.AsNoTracking().OrderBy(l => l.LineNumber).Select(l => new { l.Quantity, l.PickLocationId }).ToList();
        // The result is 3 at L1 plus 2 with no location, still 5 in total.
        Assert.Equal([(3, (int?)location.Id), (2, null)], lines.Select(l => (l.Quantity, l.PickLocationId)));

        // nothing to allocate: L1's 3 are reserved by the first line
        var second = (await allocation.AllocatePickTicketAsync(ticket.Id, false, "tester")).Value;
        // L1's 3 are all reserved by the first line, so nothing new is allocated and the open line
        // is counted as unknown.
        Assert.Equal((0, 1), (second.SuccessfulInventoryAllocationCount, second.UnknownInventoryAllocationCount));

        // a held ticket is refused unless released; deallocation clears the resolved location
        ticket.Status = PickTicketStatus.OnHold;
        await ctx.SaveChangesAsync();
        // A held ticket is refused unless the call asks to release it.
        Assert.Equal("Allocation.PickTicketHeld", (await allocation.AllocatePickTicketAsync(ticket.Id, false, "tester")).FirstError.Code);
        // The pattern match reads both counts from one call: one line deallocated and one held
        // ticket.
        Assert.Equal((1, 1), ((await allocation.DeallocatePickTicketAsync(ticket.Id, false, true, "tester")).Value is var d ? (d.DeallocationCount, d.HeldPickTicketCount) : default));
        // Passing true releases the held ticket before allocating, as the released count shows.
        var released = (await allocation.AllocateOrderAsync(order.Id, true, "tester")).Value;
        // The tracked ticket shows the new status because the service changed the same instance on
        // the shared context.
        Assert.Equal((1, PickTicketStatus.Available), (released.ReleasedPickTicketCount, ticket.Status));
        // never more than L1 holds: the open lines take its 3 between them, 2 stay open
        Assert.Equal((3, 2), (ctx.PickTicketLines.Where(l => l.PickLocationId == location.Id).Sum(l => l.Quantity),
            ctx.PickTicketLines.Where(l => l.PickLocationId == null).Sum(l => l.Quantity)));
        // Reallocating an unknown line id gives a NotFound-style error code, not an exception.
        Assert.Equal("Allocation.PickTicketLineNotFound", (await allocation.ReallocatePickTicketLinesAsync([Guid.NewGuid()], false)).FirstError.Code);
        Assert.Equal("Allocation.OrderNotFound", (await allocation.ReallocateOrderAsync(Guid.NewGuid())).FirstError.Code);
    }

    [Fact]
    public async Task J35_allocation_triggers_come_from_the_order_process()
    {
        using var ctx = TestDb.Create();
        var (order, ticket) = await SeedPickedOrderAsync(ctx, picked: 0);
        // The resolver is built directly on the context; it needs no container.
        var resolver = new AllocationTriggerResolver(ctx);
        // The order has no process yet, so no trigger applies.
        Assert.False(await resolver.HasTriggerAsync(ticket.Id, AllocationTriggers.PickTicketCreated));

        order.OrderProcess = new FulfillableOrderProcess
        {
            Name = "FP", Description = "", BgColor = "", FgColor = "", PickingProcess = new PickingProcess { Name = "Pick" },
            PackingProcess = new PackingProcess { Name = "Pack" }, AllocationTriggers = AllocationTriggers.PickTicketCreated | AllocationTriggers.PickTicketBatched,
        };
        await ctx.SaveChangesAsync();
        // Only the flags set on the process answer true: PickTicketCreated is set,
        // PickTicketStarted is not.
        Assert.Equal((true, false), (await resolver.HasTriggerAsync(ticket.Id, AllocationTriggers.PickTicketCreated),
            await resolver.HasTriggerAsync(ticket.Id, AllocationTriggers.PickTicketStarted)));
        // The filter keeps only ticket ids that exist and whose process has the flag; the random
        // id is dropped.
        Assert.Equal([ticket.Id], await resolver.FilterByTriggerAsync([ticket.Id, Guid.NewGuid()], AllocationTriggers.PickTicketBatched));
    }
}
