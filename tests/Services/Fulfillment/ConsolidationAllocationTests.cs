using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Allocation;
using CYNOTIA.Mgr.Services.FulfillableConsolidationLines;
using CYNOTIA.Mgr.Services.FulfillableConsolidationLines.Models;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;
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
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ctx);
        services.AddLogging();
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddScoped<IOrderFulfillmentService, OrderFulfillmentService>();
        services.AddScoped<IFulfillableConsolidationService, FulfillableConsolidationService>();
        services.AddScoped<IFulfillableConsolidationCreateService, FulfillableConsolidationCreateService>();
        services.AddScoped<IFulfillableConsolidationLineService, FulfillableConsolidationLineService>();
        services.AddScoped<IAllocationService, AllocationService>();
        return services.BuildServiceProvider();
    }

    /// <summary>Sales order SO-1 (one line of 5, item SKU1) with pick ticket PT-1 whose line has 3 picked.</summary>
    private static async Task<(SalesOrder Order, PickTicket Ticket)> SeedPickedOrderAsync(ManagerContext ctx, int picked = 3)
    {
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
        if (picked > 0) ticketLine.Picks.Add(new Pick { Quantity = picked, LpnNumber = "" });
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

        var id = await create.CreateAsync(new CreateFulfillableConsolidationWithIds { PickTicketIds = [ticket.Id] }, new(), "tester");

        Assert.False(id.IsError, id.IsError ? id.FirstError.Description : null);
        ctx.ChangeTracker.Clear();
        var c = ctx.FulfillableConsolidations.Include(x => x.Lines).Include(x => x.OrderFulfillments).Single();
        Assert.Equal(("SO-1-PTC-1", "rush", ticket.Id), (c.PickTicketConsolidationNumber, c.Notes, ctx.PickTickets.Single(p => p.PickTicketConsolidationId == c.Id).Id));
        Assert.Equal(3, c.Lines.Single().Quantity);
        Assert.Equal(("SO-1-OF-1", OrderFulfillmentStatus.Available), (c.OrderFulfillments.Single().OrderFulfillmentNumber, c.OrderFulfillments.Single().Status));
        Assert.Equal(3, await sp.GetRequiredService<IFulfillableConsolidationLineService>().GetTotalOpenLineQtyForItemAsync(c.Lines.Single().ItemMasterId));
    }

    [Fact]
    public async Task J35_allocates_inventory_to_an_order_line_splitting_what_one_location_cannot_cover()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (order, ticket) = await SeedPickedOrderAsync(ctx, picked: 0);
        var facility = new Facility { Name = "Main", IsActive = true, FulfillmentCapable = true };
        var location = new Location { Name = "L1", DisplayName = "L1", Facility = facility, LocType = LocationType.Pick };
        ticket.Facility = facility;
        ticket.AllocationProcess = new AllocationInventoryAutoProcess
        {
            Name = "Auto", Description = "", OrderAge = new(1, 1), OrderShipByDeadline = new(1, 1), ItemValue = new(1, 1),
            OrderCompletion = new(1, 1), InventoryAge = new(1, 1), LotExpiration = new(1, 1), QuantityUsage = new(1, 1),
        };
        ctx.Inventories.Add(new Inventory { ItemMasterId = ctx.ItemMasters.Single().Id, Quantity = 3, Location = location });
        await ctx.SaveChangesAsync();
        var allocation = sp.GetRequiredService<IAllocationService>();

        // partial allocation: 3 of the 5 at L1, the other 2 split onto a new open line
        var first = (await allocation.AllocatePickTicketAsync(ticket.Id, false, "tester")).Value;
        Assert.Equal((1, 1), (first.SuccessfulInventoryAllocationCount, first.SplitLineCount));
        var lines = ctx.PickTicketLines.AsNoTracking().OrderBy(l => l.LineNumber).Select(l => new { l.Quantity, l.PickLocationId }).ToList();
        Assert.Equal([(3, (int?)location.Id), (2, null)], lines.Select(l => (l.Quantity, l.PickLocationId)));

        // nothing to allocate: L1's 3 are reserved by the first line
        var second = (await allocation.AllocatePickTicketAsync(ticket.Id, false, "tester")).Value;
        Assert.Equal((0, 1), (second.SuccessfulInventoryAllocationCount, second.UnknownInventoryAllocationCount));

        // a held ticket is refused unless released; deallocation clears the resolved location
        ticket.Status = PickTicketStatus.OnHold;
        await ctx.SaveChangesAsync();
        Assert.Equal("Allocation.PickTicketHeld", (await allocation.AllocatePickTicketAsync(ticket.Id, false, "tester")).FirstError.Code);
        Assert.Equal((1, 1), ((await allocation.DeallocatePickTicketAsync(ticket.Id, false, true, "tester")).Value is var d ? (d.DeallocationCount, d.HeldPickTicketCount) : default));
        var released = (await allocation.AllocateOrderAsync(order.Id, true, "tester")).Value;
        Assert.Equal((1, PickTicketStatus.Available), (released.ReleasedPickTicketCount, ticket.Status));
        // never more than L1 holds: the open lines take its 3 between them, 2 stay open
        Assert.Equal((3, 2), (ctx.PickTicketLines.Where(l => l.PickLocationId == location.Id).Sum(l => l.Quantity),
            ctx.PickTicketLines.Where(l => l.PickLocationId == null).Sum(l => l.Quantity)));
        Assert.Equal("Allocation.PickTicketLineNotFound", (await allocation.ReallocatePickTicketLinesAsync([Guid.NewGuid()], false)).FirstError.Code);
        Assert.Equal("Allocation.OrderNotFound", (await allocation.ReallocateOrderAsync(Guid.NewGuid())).FirstError.Code);
    }
}
