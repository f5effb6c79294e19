/*
 * Drives the routing, allocation process and order fulfillment services through a provider wired
 * the way a caller builds it. The test's own ManagerContext is registered as a singleton, so the
 * services work on the same context the test seeds. Helpers seed whole object graphs in one save:
 * a routed sales order with ranked facilities, fulfillments that each have their own
 * consolidation, and a packed consolidation line with its pick ticket line and order line. Each
 * test calls service methods and asserts on the returned error codes or on rows read back through
 * TestDb.Second. The mediator is registered because several assertions depend on handlers that run
 * when the fulfillment service publishes events.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AllocationProcesses;
using CYNOTIA.Mgr.Services.AllocationProcesses.Models;
using CYNOTIA.Mgr.Services.FulfillmentRoutePlanning;
using CYNOTIA.Mgr.Services.FulfillmentRoutingSelectionStrategies;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core.Models;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Fulfillment;

/// <summary>
/// J32–J35 on the SQLite stand-in, through the services as a caller builds them.
/// Needs SQL Server (not run here): nothing in these areas reads a SQL view, stored procedure or
/// Dapper text on the paths tested.
/// </summary>
public class FulfillmentTests
{
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        // Registering the existing instance gives every resolved service the same context that the
        // test adds entities to and saves through.
        services.AddSingleton(ctx);
        services.AddLogging();
        // Published fulfillment events reach their handlers through this mediator; the status and
        // history-log assertions below depend on those handlers having run.
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddScoped<IFacilitySelectionStrategy, DefaultFacilitySelectionStrategy>();
        services.AddScoped<IFacilitySelectionStrategyResolver, FacilitySelectionStrategyResolver>();
        services.AddScoped<IFulfillmentRoutingPlanService, FulfillmentRoutingPlanService>();
        services.AddScoped<IAllocationProcessService, AllocationProcessService>();
        services.AddScoped<IOrderFulfillmentService, OrderFulfillmentService>();
        services.AddSalesOrderService();
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Sets the order number and gives each of the other string fields listed an empty value, so
    /// every seeded order carries the same blank fields.
    /// </summary>
    private static T NewOrder<T>(string number) where T : Order, new() => new()
    {
        OrderNumber = number, ClientOrderNumber = "", Notes = "", ExternalId = "", ExternalSystem = "",
        Barcode = "", CustomField1 = "", CustomField2 = "", CustomField3 = "", CustomField4 = "",
    };

    /// <summary>A sales order on a routing process ("default" strategy) with the given facilities in priority order.</summary>
    private static async Task<SalesOrder> SeedRoutedOrderAsync(ManagerContext ctx, IServiceProvider sp,
        FulfillmentRoutingMode mode, params Facility[] facilities)
    {
        // This sync has to come first, because the Single query below needs exactly one stored
        // strategy with type key default and throws otherwise.
        await sp.GetRequiredService<IFacilitySelectionStrategyResolver>().SyncFacilitySelectionStrategiesAsync();
        var routing = new FulfillmentRoutingProcess
        {
            Name = "R", RoutingMode = mode,
            FacilitySelectionStrategy = ctx.FulfillmentRoutingFacilitySelectionStrategies.Single(s => s.TypeKey == "default"),
        };
        for (var i = 0; i < facilities.Length; i++)
        {
            // Priorities are 1-based in argument order, so the first facility passed ranks first;
            // in the J34 routing test Closed gets 1 and Main gets 2.
            routing.FacilityPriorities.Add(new() { Facility = facilities[i], Priority = i + 1 });
        }

        // One item instance, SKU1, used by the single order line below.
        var item = new ItemMaster { ItemNumber = "SKU1" };
        var order = NewOrder<SalesOrder>("SO-1");
        order.OrderProcess = new FulfillableOrderProcess
        {
            Name = "FP", Description = "", BgColor = "", FgColor = "",
            PickingProcess = new PickingProcess { Name = "Pick" }, PackingProcess = new PackingProcess { Name = "Pack" }, RoutingProcess = routing,
        };
        // One line of 5 units; the remaining-quantity checks later count against these 5.
        order.OrderLines.Add(new ItemOrderLine { LineNumber = 1, Quantity = 5, ItemMaster = item });
        // Adding the order saves the whole graph with it: process, routing, priorities, facilities
        // and item.
        ctx.Orders.Add(order);
        await ctx.SaveChangesAsync();
        return order;
    }

    [Fact]
    public async Task J34_routes_an_order_to_the_first_capable_facility_by_the_default_strategy()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var closed = new Facility { Name = "Closed", IsActive = false, FulfillmentCapable = true };
        var main = new Facility { Name = "Main", IsActive = true, FulfillmentCapable = true };
        // Closed ranks first but is inactive, so routing has to pass over it and choose Main.
        var order = await SeedRoutedOrderAsync(ctx, sp, FulfillmentRoutingMode.SingleFacility, closed, main);
        var plans = sp.GetRequiredService<IFulfillmentRoutingPlanService>();

        var planId = await plans.CreatePlanAsync(order.Id, "tester");

        Assert.False(planId.IsError);
        var plan = ctx.FulfillmentRoutingPlans.Include(p => p.Entries).Single(p => p.Id == planId.Value);
        // In SingleFacility mode the plan holds exactly one entry, and that entry is Main.
        Assert.Equal((FulfillmentRoutingPlanStatus.Active, main.Id), (plan.Status, plan.Entries.Single().FacilityId));
        // A second plan for an order that already has one is refused.
        Assert.Equal("FulfillmentRoutingPlan.AlreadyExists", (await plans.CreatePlanAsync(order.Id, "tester")).FirstError.Code);

        // remaining quantity: no stock at Main -> none; with stock -> a ticket for the 5 units, then none left
        Assert.Null((await plans.CreateRemainingQuantityPickTicketAsync(order.Id, "tester")).Value);
        // The stock of 9 and its new location in Main are saved through the shared context, so the
        // plan service sees them on its next call.
        ctx.Inventories.Add(new Inventory
        {
            ItemMasterId = ctx.ItemMasters.Single().Id, Quantity = 9,
            Location = new Location { Name = "L1", DisplayName = "L1", Facility = main },
        });
        await ctx.SaveChangesAsync();
        var ticketId = (await plans.CreateRemainingQuantityPickTicketAsync(order.Id, "tester")).Value;
        // The ticket lines sum to the 5 ordered, not to the 9 in stock.
        Assert.Equal(5, ctx.PickTicketLines.Where(l => l.PickTicketId == ticketId).Sum(l => l.Quantity));
        Assert.Null((await plans.CreateRemainingQuantityPickTicketAsync(order.Id, "tester")).Value);
    }

    [Theory]
    [InlineData(FulfillmentRoutingMode.SingleFacility, false, "FulfillmentRoutingPlan.NoEligibleFacilities")]
    [InlineData(FulfillmentRoutingMode.HubAndSpoke, true, "FulfillmentRoutingPlan.UnsupportedRoutingMode")]
    public async Task J34_routing_errors(FulfillmentRoutingMode mode, bool capable, string code)
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        // A single active facility whose capability is toggled: in SingleFacility mode an
        // incapable facility leaves nothing to choose, while HubAndSpoke is refused on its mode
        // even with a capable facility.
        var order = await SeedRoutedOrderAsync(ctx, sp, mode, new Facility { Name = "F", IsActive = true, FulfillmentCapable = capable });
        var plans = sp.GetRequiredService<IFulfillmentRoutingPlanService>();

        Assert.Equal(code, (await plans.CreatePlanAsync(order.Id, "tester")).FirstError.Code);
        // An id matching no order is refused with its own code, whatever the routing mode.
        Assert.Equal("FulfillmentRoutingPlan.OrderNotFound", (await plans.CreatePlanAsync(Guid.NewGuid(), "tester")).FirstError.Code);
        // Resolving the key cost, for which no strategy exists, returns a NotFound error.
        Assert.Equal("FacilitySelectionStrategy.NotFound", sp.GetRequiredService<IFacilitySelectionStrategyResolver>().Resolve("cost").FirstError.Code);
    }

    [Fact]
    public async Task J35_allocation_process_create_update_delete()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var service = sp.GetRequiredService<IAllocationProcessService>();
        // Each of the three criteria gets a pair of values; the first value of each pair is what
        // reads back as Weight.
        var data = new AddOrUpdateAllocationProcess
        {
            Name = "Auto", Type = AllocationProcessType.InventoryAuto,
            InventoryAge = new(0.5, 1), LotExpiration = new(0.25, 1), QuantityUsage = new(0.25, 1),
        };

        var id = (await service.CreateAsync(data, "tester")).Value;
        // Creating the same data a second time is refused on its name.
        Assert.Equal("AllocationProcess.DuplicateName", (await service.CreateAsync(data, "tester")).FirstError.Code);
        // Setting Id turns the same request object into an update of the process just created.
        data.Id = id;
        data.Name = "Auto 2";
        data.InventoryAge = new(0.6, 2);
        Assert.False((await service.UpdateAsync(data, "tester")).IsError);

        // The result is cast to the inventory auto type, which matches the InventoryAuto type set
        // above.
        var read = (AllocationInventoryAutoProcess)(await service.GetAllocationProcessAsync(id)).Value;
        // After the update the weights are 0.6, 0.25 and 0.25, so InventoryWeightSum gives 1.1.
        Assert.Equal(("Auto 2", 0.6, 1.1), (read.Name, read.InventoryAge.Weight, read.InventoryWeightSum()));
        Assert.False((await service.DeleteAsync(id)).IsError);
        Assert.Equal("AllocationProcess.NotFound", (await service.GetAllocationProcessAsync(id)).FirstError.Code);
    }

    /// <summary>
    /// Each fulfillment gets its own consolidation with the same number n, and its fulfillment
    /// number follows SO-1-OF-n, the form the merge test later looks up by name.
    /// </summary>
    private static OrderFulfillment NewFulfillment(SalesOrder order, int n, string notes) => new()
    {
        Order = order, FulfillmentNumber = n, OrderFulfillmentNumber = $"SO-1-OF-{n}", Notes = notes,
        FulfillableConsolidation = new FulfillableConsolidation
        {
            Order = order, ConsolidationNumber = n, PickTicketConsolidationNumber = $"C{n}", Notes = "",
        },
    };

    /// <summary>A packed consolidation line of 2 x SKU1 on the fulfillment's consolidation, picked on ticket PT-1.</summary>
    private static FulfillableConsolidationLine NewPackedLine(SalesOrder order, OrderFulfillment fulfillment)
    {
        // The same item instance backs the consolidation line, the pick ticket line and the order
        // line, so a single item row is saved for all three.
        var item = new ItemMaster { ItemNumber = "SKU1" };
        return new FulfillableConsolidationLine
        {
            Consolidation = fulfillment.FulfillableConsolidation, ItemMaster = item, LineNumber = 1, Quantity = 2, Notes = "", BgColor = "", FgColor = "",
            PackStatus = PackStatus.Packed, PickTicketLine = new PickTicketLine
            {
                LineNumber = 1, Quantity = 2, ItemMaster = item, PickTicket = new PickTicket { PickTicketNumber = "PT-1", Order = order },
                OrderLine = new ItemOrderLine { LineNumber = 1, Quantity = 2, ItemMaster = item, Order = order },
            },
        };
    }

    [Fact]
    public async Task J32_completing_a_fulfillment_logs_packing_complete_from_its_last_closed_package_through_the_mediator()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var fulfillment = NewFulfillment(NewOrder<SalesOrder>("SO-1"), 1, "");
        ctx.Add(fulfillment);
        await ctx.SaveChangesAsync();
        // Two closed packages five minutes apart, plus an open package newer than both; the open
        // one is newest but not closed, so the log is expected to name D2 and its user.
        ctx.AddRange(new ShippingPackage { OrderFulfillmentId = fulfillment.Id, Status = ShippingPackageStatus.Closed, Device = "D1", User = "ann", UpdatedDateTime = DateTime.UtcNow.AddMinutes(-5) },
            new ShippingPackage { OrderFulfillmentId = fulfillment.Id, Status = ShippingPackageStatus.Closed, Device = "D2", User = "bob", UpdatedDateTime = DateTime.UtcNow },
            new ShippingPackage { OrderFulfillmentId = fulfillment.Id, Status = ShippingPackageStatus.Open, Device = "D3", User = "cy", UpdatedDateTime = DateTime.UtcNow.AddMinutes(5) });
        await ctx.SaveChangesAsync();

        // Completion publishes the event whose handler writes the history log read below.
        Assert.False((await sp.GetRequiredService<IOrderFulfillmentService>().CompleteFulfillmentAsync(fulfillment.Id, "tester")).IsError);

        // PackingCompleteHistoryLogHandler answers OrderFulfillmentCompletedEvent: the newest closed package names device and user
        var log = TestDb.Second(ctx).HistoryLogs.Single(h => h.Type == HistoryLogRecordType.PackingComplete);
        // The log's OrderNumber holds the fulfillment number, not the order number SO-1.
        Assert.Equal(("SO-1-OF-1", "D2", "bob"), (log.OrderNumber, log.Device, log.User));
    }

    [Fact]
    public async Task J32_reset_packs_removes_the_packs_and_package_items_and_unpacks_the_lines()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var order = NewOrder<SalesOrder>("SO-1");
        var fulfillment = NewFulfillment(order, 1, "");
        var line = NewPackedLine(order, fulfillment);
        // The package links to the fulfillment by navigation, so it is saved together with the
        // fulfillment and the line in the one SaveChanges below.
        var package = new ShippingPackage { OrderFulfillment = fulfillment };
        package.ShippingPackageItems.Add(new ShippingPackageItem { FulfillableConsolidationLine = line, Quantity = 2 });
        // This pack ties the packed line to the package; the assertions below expect the reset to
        // delete it along with the package item.
        line.Packs.Add(new Pack { Quantity = 2, LpnNumber = "", ShippingPackage = package });
        ctx.AddRange(fulfillment, line, package);
        await ctx.SaveChangesAsync();

        Assert.False((await sp.GetRequiredService<IOrderFulfillmentService>().ResetPacksAsync(fulfillment.Id, "tester")).IsError);

        using var fresh = TestDb.Second(ctx);
        Assert.Equal((0, 0, PackStatus.NotPacked), (fresh.Packs.Count(), fresh.ShippingPackageItems.Count(), fresh.FulfillableConsolidationLines.Single().PackStatus));
        // the emptied package is kept, and the recalculation on the reset's event leaves the fulfillment Available
        Assert.Equal((1, OrderFulfillmentStatus.Available), (fresh.ShippingPackages.Count(), fresh.OrderFulfillments.Single().Status));
    }

    [Fact]
    public async Task J32_merge_of_fulfillments_and_status_recalculation_through_the_mediator()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var order = NewOrder<SalesOrder>("SO-1");
        var source = NewFulfillment(order, 1, "fragile");
        var destination = NewFulfillment(order, 2, "gate 4");
        ctx.AddRange(source, destination);
        await ctx.SaveChangesAsync();
        // The package uses source.Id, which is read only after the first save, and carries a
        // packed line of 2 units that the merge moves to the destination.
        ctx.Add(new ShippingPackage { OrderFulfillmentId = source.Id, ShippingPackageItems = { new() { FulfillableConsolidationLine = NewPackedLine(order, source), Quantity = 2 } } });
        await ctx.SaveChangesAsync();
        // Clearing the tracker detaches every entity, so the service loads both fulfillments from
        // the database instead of reusing these instances.
        ctx.ChangeTracker.Clear();
        var service = sp.GetRequiredService<IOrderFulfillmentService>();

        // Merging a fulfillment into itself is refused as a validation error.
        Assert.Equal("General.Validation", (await service.MergeFulfillmentsAsync(
            new MergeFulfillmentsWithIds { SourceId = source.Id, DestinationId = source.Id }, "tester")).FirstError.Code);
        var merged = await service.MergeFulfillmentsAsync(
            new MergeFulfillmentsWithNames { SourceFulfillmentNumber = "SO-1-OF-1", DestinationFulfillmentNumber = "SO-1-OF-2" }, "tester");

        // the merge publishes OrderFulfillmentStateChangedEvent; OrderFulfillmentStatusRecalculationHandler
        // (found by the generated AddMediator) moves the destination, now holding the packed package, to InProgress
        Assert.False(merged.IsError);
        using var fresh = TestDb.Second(ctx);
        var left = fresh.OrderFulfillments.Include(f => f.ShippingPackages).Single();
        // Notes are joined destination first, gate 4 then fragile, separated by a semicolon; the
        // package has moved across, and only the destination remains.
        Assert.Equal((destination.Id, "gate 4; fragile", 1, OrderFulfillmentStatus.InProgress),
            (left.Id, left.Notes, left.ShippingPackages.Count, left.Status));
        // ContinueWith unwraps the result's Value; false means the source's number no longer
        // exists.
        Assert.False(await service.FulfillmentExistsAsync("SO-1-OF-1").ContinueWith(t => t.Result.Value));

        // hold, then an event published straight through the mediator leaves a held fulfillment alone
        await service.HoldAsync(destination.Id, "tester");
        // Publishing the state-changed event directly runs the recalculation without any service
        // call, and the held status must survive it.
        await sp.GetRequiredService<IPublisher>().Publish(new OrderFulfillmentStateChangedEvent(destination.Id, order.Id));
        Assert.Equal(OrderFulfillmentStatus.OnHold, TestDb.Second(ctx).OrderFulfillments.Single().Status);
        // Deleting an id that matches no fulfillment is refused as not found.
        Assert.Equal("General.NotFound", (await service.DeleteAsync(Guid.NewGuid())).FirstError.Code);
    }
}
