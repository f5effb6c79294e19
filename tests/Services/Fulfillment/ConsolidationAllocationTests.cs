using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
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
}
