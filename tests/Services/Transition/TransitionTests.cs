using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.Items.Conversion;
using CYNOTIA.Mgr.Services.Kits;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.OrderLines;
using CYNOTIA.Mgr.Services.OrderLines.Validation;
using CYNOTIA.Mgr.Services.OrderProcesses;
using CYNOTIA.Mgr.Services.PickTicketLines;
using CYNOTIA.Mgr.Services.PickTickets.Create;
using CYNOTIA.Mgr.Services.SalesOrders.Core;
using CYNOTIA.Mgr.Services.SalesOrders.Create;
using CYNOTIA.Mgr.Services.Tags;
using CYNOTIA.Mgr.Services.Transition;
using CYNOTIA.Mgr.Services.Transition.Models;
using CYNOTIA.Mgr.Services.UserGroups;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

#pragma warning disable CS0618 // Area, AreaMapping, AreaZoneMapping are [Obsolete] transition helpers

namespace CYNOTIA.Tests.Services.Transition;

/// <summary>
/// J36 on the SQLite stand-in, through the services as a caller builds them: map legacy areas (and
/// area/source-zone partitions) to facilities and zones, and run a transition attempt
/// (OrderManagementTransitionService), whose legacy-order sync is the shipped reconcile (sales
/// order, pick ticket, picks, tags and, with pack activity, consolidation, fulfillment, packages and
/// packs). Nothing on these paths needs SQL Server. What would: the transition pieces that use
/// Dapper/SqlClient with T-SQL are not run here.
/// </summary>
public class TransitionTests
{
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ctx);
        services.AddLogging();
        services.AddScoped<IAreaMappingService, AreaMappingService>();
        services.AddScoped<IAreaZoneMappingService, AreaZoneMappingService>();
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddScoped<IAppSettingsService, AppSettingsService>().AddScoped<IClientService, ClientService>()
            .AddScoped<IOrderProcessService, OrderProcessService>().AddScoped<ILocationService, LocationService>()
            .AddScoped<IInventoryService, InventoryService>().AddScoped<IItemBomService, ItemBomService>()
            .AddScoped<IResolveBomService, ResolveBomService>().AddScoped<IBundleExpansionService, BundleExpansionService>()
            .AddScoped<IKitExpansionService, KitExpansionService>().AddScoped<IOrderLineInvariantValidator, OrderLineInvariantValidator>()
            .AddScoped<IItemOrderLineFactory, ItemOrderLineFactory>().AddScoped<ISalesOrderService, SalesOrderService>()
            .AddScoped<ISalesOrderCreateService, SalesOrderCreateService>().AddScoped<ITagService, TagService>()
            .AddScoped<IOrderLineCapacityService, OrderLineCapacityService>().AddScoped<IPickTicketLineService, PickTicketLineService>()
            .AddScoped<IPickTicketCreateService, PickTicketCreateService>().AddScoped<IOrderFulfillmentService, OrderFulfillmentService>()
            .AddScoped<IFulfillableConsolidationService, FulfillableConsolidationService>()
            .AddScoped<IFulfillableConsolidationCreateService, FulfillableConsolidationCreateService>()
            .AddScoped<IUserGroupService, UserGroupService>().AddScoped<IItemBundleConversionService, ItemBundleConversionService>()
            .AddSingleton<IDocumentBlobStore>(new DocumentBlobStore(Path.Combine(Path.GetTempPath(), "cynotia-transition-tests")))
            .AddScoped<IOrderManagementTransitionService, OrderManagementTransitionService>();
        // for the handlers of the pick ticket and consolidation events of the order sync
        services.AddPickTicketBatchService().AddScoped<IAssemblyConsolidationService, AssemblyConsolidationService>();
        return services.BuildServiceProvider();
    }

    /// <summary>The area seed plus app settings, a legacy group with a user working in the Bulk
    /// area, two items and a legacy kit of them, two legacy order headers (one in a batch, with a lot
    /// number) and a sales order no header has any more.</summary>
    private static async Task<Seed> SeedTransitionAsync(ManagerContext ctx)
    {
        var s = await SeedAsync(ctx);
        var (a, b) = (new ItemMaster { ItemNumber = "A" }, new ItemMaster { ItemNumber = "B" });
        var group = new Group { Name = "Pickers" };
        var kit = new KitHeader { KitNumber = "KIT-1", Enabled = true };
        kit.Items.Add(new KitItem { Item = a, Quantity = 1 });
        kit.Items.Add(new KitItem { Item = b, Quantity = 2 });
        ctx.AddRange(a, b, new ItemMaster { ItemNumber = "KIT-1" }, kit, group, new AppSettings { TimeZone = "UTC" });
        await ctx.SaveChangesAsync();
        var user = new User { UserName = "ann", GroupId = group.Id };
        ctx.Users.Add(user);
        await ctx.SaveChangesAsync();
        ctx.UserAreas.Add(new UserArea { UserId = user.Id, AreaId = s.Bulk.Id });
        var h1 = new OrderHeader { OrderNumber = "L-1", CustomerName = "Cust", VendorName = "Acme", OrderStatus = LegacyOrderStatus.InProcess,
            Batch = new Batch { Name = "Wave 1", Notes = "", Status = BatchStatus.InProcess } };
        var packed = new OrderDetail { LineNumber = 1, ItemMasterId = a.Id, Quantity = 2, Status = OrderDetailStatus.Packed, OrderDetailLotSerials = { new OrderDetailLotSerial { LotNumber = "LOT-7", Quantity = 2 } } };
        packed.OrderDetailPicks.Add(new OrderDetailPick { Quantity = 2, BatchName = "Wave 1", CartLabel = "LOT-7" });
        h1.OrderDetails.Add(packed);
        var box = new ShippingBox { BoxNumber = 1, Status = ShippingBoxStatus.Complete, Weight = 1.5m };
        box.ShippingBoxItems.Add(new ShippingBoxItem { OrderDetail = packed, Quantity = 2, LotNumber = "LOT-7" });
        h1.ShippingBoxes.Add(box);
        h1.OrderDetails.Add(new OrderDetail { LineNumber = 2, ItemMasterId = b.Id, Quantity = 1 });
        var h2 = new OrderHeader { OrderNumber = "L-2" };
        h2.OrderDetails.Add(new OrderDetail { LineNumber = 1, ItemMasterId = a.Id, Quantity = 4 });
        h2.OrderDetails.Add(new OrderDetail { LineNumber = 2, ItemMasterId = b.Id, Quantity = 2 });
        ctx.OrderHeaders.AddRange(h1, h2);
        ctx.SalesOrders.Add(new SalesOrder { OrderNumber = "GONE", ClientOrderNumber = "", Notes = "", ExternalId = "", ExternalSystem = "", Barcode = "", CustomField1 = "", CustomField2 = "", CustomField3 = "", CustomField4 = "" });
        await ctx.SaveChangesAsync();
        return s;
    }

    [Fact]
    public async Task J36_transition_maps_areas_brings_legacy_orders_in_goes_live_and_reverts()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var s = await SeedTransitionAsync(ctx);
        var transition = sp.GetRequiredService<IOrderManagementTransitionService>();

        // a new attempt seeds the default process and points the settings at it
        var attempt = (await transition.CreateAttemptAsync("tester")).Value;
        Assert.Equal((TransitionStatus.NotStarted, TransitionStep.NotStarted), (attempt.Status, attempt.CurrentStep));
        var process = (await transition.GetOrderProcessListAsync()).Value.Single();
        Assert.Equal(("Default", (Guid?)process.Id), (process.Name, ctx.AppSettings.AsNoTracking().Single().DefaultFulfillableOrderProcessId));

        // map the partitions (Bulk/Legacy to the Target zone, Pick to the plant), then move the locations and users
        await sp.GetRequiredService<IAreaZoneMappingService>().BulkCreateOrUpdateAsync(
        [
            new() { AreaId = s.Bulk.Id, SourceZoneId = s.Legacy.Id, MappedEntityType = AreaMappedEntityType.Zone, TargetZoneId = s.Target.Id },
            new() { AreaId = s.Pick.Id, MappedEntityType = AreaMappedEntityType.Facility, FacilityId = s.Plant.Id },
        ], "tester");
        var partitions = (await transition.SyncAreaZonePartitionsAsync("tester")).Value;
        Assert.Equal((2, 2), (partitions.TotalProcessed, partitions.Created));
        Assert.Equal([("B1", s.Target.Id, s.Plant.Id), ("B2", s.Target.Id, s.Plant.Id), ("P1", (int?)null, s.Plant.Id)],
            ctx.Locations.AsNoTracking().OrderBy(l => l.Name).Select(l => ValueTuple.Create(l.Name, l.ZoneId, l.FacilityId!.Value)).ToList());
        Assert.Equal(3, ctx.LocationTransitionSnapshots.Count());
        Assert.Equal((s.Plant.Id, s.Target.Id), (ctx.UserFacilities.Single().FacilityId, ctx.UserZones.Single().ZoneId));

        // steps: user assignments, cycle counts flipped, legacy groups and kits migrated
        Assert.False((await transition.AdvanceStepAsync(TransitionStep.FixUserAssignments, "tester")).IsError);
        Assert.False((await transition.FlipCycleCountsAsync("tester")).IsError);
        Assert.Equal(1, (await transition.SyncGroupsForUsersAsync("tester")).Value.Created);
        Assert.Equal("Migrated: Pickers", ctx.UserGroups.AsNoTracking().Single().Name);
        Assert.Equal(1, (await transition.SyncItemBundlesAsync("tester")).Value.Created);
        Assert.Equal([1m, 2m], ctx.ItemBomComponents.OrderBy(c => c.Sequence).Select(c => c.Quantity).ToList());

        // legacy orders into sales orders with lines and a pick ticket on the plant; the order with no
        // header goes (the orphan cleanup counts it in Created too)
        var sync = (await transition.SyncOrderHeadersToSalesOrdersAsync("tester", defaultFacilityId: s.Plant.Id)).Value;
        Assert.Equal((2, 3, 0, 1), (sync.TotalProcessed, sync.Created, sync.Errored, sync.OrphanOrdersDeleted));
        var orders = ctx.SalesOrders.AsNoTracking().Include(o => o.OrderLines).Include(o => o.PickTickets).OrderBy(o => o.OrderNumber).ToList();
        Assert.Equal(["L-1", "L-2"], orders.Select(o => o.OrderNumber));
        Assert.Equal([3, 6], orders.Select(o => o.OrderLines.Sum(l => l.Quantity)));
        Assert.All(orders, o => Assert.Equal((process.Id, s.Plant.Id), (o.OrderProcessId!.Value, o.PickTickets.Single().FacilityId!.Value)));
        // the legacy batch as a pick ticket batch holding L-1's ticket, and the legacy lot number as a lot
        var batch = ctx.PickTicketBatches.AsNoTracking().Single();
        Assert.Equal(("Wave 1", PickTicketBatchStatus.InProgress, (Guid?)batch.Id, (Guid?)null), (batch.Name, batch.Status, orders[0].PickTickets[0].BatchId, orders[1].PickTickets[0].BatchId));
        Assert.Equal("LOT-7", ctx.Lots.AsNoTracking().Single().LotNumber);
        // L-1 in progress with its vendor tag; its packed line as a pick, and (pack activity) a
        // consolidation and fulfillment with the legacy box as a closed package holding a pack of the lot
        var lot = ctx.Lots.AsNoTracking().Single().Id;
        Assert.Equal((PickTicketStatus.InProgress, PickTicketStatus.Available), (orders[0].PickTickets[0].Status, orders[1].PickTickets[0].Status));
        Assert.Equal(["VendorName:Acme"], ctx.SalesOrders.AsNoTracking().Where(o => o.OrderNumber == "L-1").SelectMany(o => o.Tags).Select(t => t.Value).ToList());
        Assert.Equal((2, (int?)lot), ctx.Picks.AsNoTracking().Select(p => ValueTuple.Create(p.Quantity, p.LotId)).Single());
        var fulfillment = ctx.OrderFulfillments.AsNoTracking().Include(f => f.ShippingPackages).ThenInclude(p => p.ShippingPackageItems).Single();
        Assert.Equal((orders[0].Id, 1, ShippingPackageStatus.Closed, 2), (fulfillment.OrderId, fulfillment.ShippingPackages.Single().PackageNumber,
            fulfillment.ShippingPackages.Single().Status, fulfillment.ShippingPackages.Single().ShippingPackageItems.Single().Quantity));
        Assert.Equal((2, (int?)lot, PackStatus.Packed), ctx.Packs.AsNoTracking().Select(p => ValueTuple.Create(p.Quantity, p.LotId, p.FulfillableConsolidationLine.PackStatus)).Single());
        Assert.Equal(0, (await transition.SyncUnsyncedOrderHeadersAsync("tester")).Value.TotalProcessed);
        // a second full run changes only what changed in the legacy orders: L-2's new lines come in
        var l2 = ctx.OrderHeaders.Include(h => h.OrderDetails).Single(h => h.OrderNumber == "L-2");
        foreach (var d in l2.OrderDetails.ToList()) l2.OrderDetails.Add(new OrderDetail { LineNumber = d.LineNumber + 2, ItemMasterId = d.ItemMasterId, Quantity = d.Quantity });
        await ctx.SaveChangesAsync();
        var rerun = (await transition.SyncOrderHeadersToSalesOrdersAsync("tester", defaultFacilityId: s.Plant.Id)).Value;
        Assert.Equal((2, 1, 1), (rerun.TotalProcessed, rerun.Created, rerun.Skipped));
        Assert.Equal([1, 2, 3, 4], ctx.OrderLines.AsNoTracking().Where(l => l.Order.OrderNumber == "L-2").OrderBy(l => l.LineNumber).Select(l => l.LineNumber).ToList());
        // bundle suggestions still come, with L-2 now holding each item on two lines (summed: A:8 B:4)
        Assert.Equal(["A:8,B:4", "B:1"], (await transition.GetBundleSuggestionsAsync()).Select(x => string.Join(",", x.Components.Select(c => $"{c.ItemNumber}:{c.SuggestedQuantity}"))).Order());

        // the dashboard: everything but the legacy zone's facility is ready
        var dash = (await transition.GetTransitionDashboardDataAsync()).Value;
        Assert.Equal((TransitionStatus.InProgress, TransitionStep.SyncOrphans), (dash.CurrentAttempt!.Status, dash.CurrentAttempt.CurrentStep));
        Assert.Equal((2, 2, 0, 0, 1), (dash.TotalOrderHeaders, dash.OrderHeadersMatchedToSalesOrders, dash.UnsyncedOrderHeaders, dash.UnmappedPartitions, dash.ZonesWithoutFacility));
        Assert.Equal(["1 zone(s) have no facility."], dash.Preflight.UnmetConditions);
        Assert.Equal("Transition.PreflightFailed", (await transition.GoLiveAsync("tester")).FirstError.Code);

        Assert.Equal(0, (await transition.MapZoneToFacilityAsync(s.Legacy.Id, s.Plant.Id, false, "tester")).Value.LocationsUpdated);
        Assert.False((await transition.GoLiveAsync("tester")).IsError);
        var live = (await transition.GetCurrentAttemptAsync())!;
        Assert.Equal((TransitionStatus.Live, TransitionStep.GoLive, true), (live.Status, live.CurrentStep, live.GoLiveUtc.HasValue));
        Assert.Equal(TabletAppType.CynotiaFulfillment, ctx.AppSettings.AsNoTracking().Single().PerformOrderOperationsFrom);

        // revert: the baseline locations lose their moved zone, the partition users their links, the settings flip back
        Assert.False((await transition.CancelAndRevertGoLiveAsync("tester")).IsError);
        Assert.Equal(TransitionStatus.RolledBack, ctx.OrderManagementTransitionAttempts.AsNoTracking().Single().Status);
        Assert.Equal((0, 0, 0), (ctx.UserFacilities.Count(), ctx.UserZones.Count(), ctx.Locations.Count(l => l.ZoneId != null)));
        Assert.Equal(TabletAppType.WmsFusion, ctx.AppSettings.AsNoTracking().Single().PerformOrderOperationsFrom);
    }

    [Fact]
    public async Task J36_migrated_kit_carries_the_acting_user()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        await SeedTransitionAsync(ctx);

        Assert.Equal(1, (await sp.GetRequiredService<IOrderManagementTransitionService>().SyncItemBundlesAsync("tester")).Value.Created);
        Assert.Equal(("tester", "tester"), (ctx.ItemBoms.AsNoTracking().Single().UpdatedBy,
            ctx.ItemMasters.AsNoTracking().Single(i => i.ItemNumber == "KIT-1").UpdatedBy));
    }

    [Fact]
    public async Task J36_attempt_rules_second_attempt_step_order_cancel_cleanup_and_finalize()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var s = await SeedTransitionAsync(ctx);
        var transition = sp.GetRequiredService<IOrderManagementTransitionService>();

        // the dashboard before any attempt: partitions from the locations
        var before = (await transition.GetTransitionDashboardDataAsync()).Value;
        Assert.Equal(((OrderManagementTransitionAttempt?)null, 2, 2), (before.CurrentAttempt, before.TotalPartitions, before.UnmappedPartitions));
        Assert.Equal("Transition.NoCurrentAttemptToCancel", (await transition.CancelAttemptAsync("tester")).FirstError.Code);
        Assert.Equal("Transition.UserRequired", (await transition.CreateAttemptAsync(" ")).FirstError.Code);
        Assert.False((await transition.CreateAttemptAsync("tester")).IsError);
        // one attempt at a time
        Assert.Equal("Transition.CurrentAttemptExists", (await transition.CreateAttemptAsync("tester")).FirstError.Code);

        // a step reported out of order is recorded but never moves the current step back
        Assert.False((await transition.AdvanceStepAsync(TransitionStep.SyncOrphans, "tester")).IsError);
        Assert.False((await transition.AdvanceStepAsync(TransitionStep.MapAreas, "tester")).IsError);
        var attempt = (await transition.GetCurrentAttemptAsync())!;
        Assert.Equal((TransitionStatus.InProgress, TransitionStep.SyncOrphans, true), (attempt.Status, attempt.CurrentStep, attempt.AreasMappedUtc.HasValue));
        Assert.Equal("Transition.RevertNotValid", (await transition.CancelAndRevertGoLiveAsync("tester")).FirstError.Code);

        // something to clean up: the legacy orders (and batch) brought in, a migrated group and kit, a user assignment
        Assert.Equal(1, (await transition.SyncOrderHeadersToSalesOrdersAsync("tester")).Value.OrphanOrdersDeleted);
        await transition.SyncGroupsForUsersAsync("tester");
        await transition.SyncItemBundlesAsync("tester");
        ctx.UserFacilities.Add(new UserFacility { UserId = ctx.Users.Single().Id, FacilityId = s.Plant.Id });
        await ctx.SaveChangesAsync();

        // cleanup and finalize only while cancelling
        Assert.Equal("Transition.CleanupNotValid", (await transition.PerformCancellationCleanupAsync("tester")).FirstError.Code);
        Assert.Equal("Transition.FinalizeNotValid", (await transition.FinalizeCancellationAsync("tester")).FirstError.Code);
        Assert.False((await transition.CancelAttemptAsync("tester")).IsError);
        Assert.Equal("Transition.CancellationInProgress", (await transition.CreateAttemptAsync("tester")).FirstError.Code);
        Assert.Equal(["L-1", "L-2"], (await transition.PerformCancellationCleanupAsync("tester")).Value.Order());
        Assert.Equal((0, 0, 0, 0, 0), (ctx.SalesOrders.Count(), ctx.PickTicketBatches.Count(), ctx.UserGroups.Count(), ctx.UserFacilities.Count(), ctx.ItemBoms.Count()));
        Assert.False((await transition.FinalizeCancellationAsync("tester")).IsError);
        Assert.Null(await transition.GetCurrentAttemptAsync());
        Assert.Equal(TransitionStatus.Cancelled, ctx.OrderManagementTransitionAttempts.AsNoTracking().Single().Status);
        // a new attempt may start again
        Assert.False((await transition.CreateAttemptAsync("tester")).IsError);

        // bundle suggestions from the legacy orders (A:2 B:1 and A:4 B:2 share one ratio, the one scanned
        // first stands for both; B alone at 1 beside another item), none over an existing bundle; A:2 B:1
        // taken as bundle AB (it divides A:4 B:2), which then matches
        static string Spec(BundleSuggestion x) => $"{x.ExistingBundleItemNumber}|" + string.Join(",", x.Components.Select(c => $"{c.ItemNumber}:{c.SuggestedQuantity}"));
        Assert.Equal(["|A:4,B:2", "|B:1"], (await transition.GetBundleSuggestionsAsync()).Select(Spec).Order());
        var ab = new CreateBundleFromSuggestionRequest { Name = " AB ", Components = [new() { ItemMasterId = ctx.ItemMasters.Single(i => i.ItemNumber == "A").Id, Quantity = 2 }, new() { ItemMasterId = ctx.ItemMasters.Single(i => i.ItemNumber == "B").Id, Quantity = 1 }] };
        Assert.Equal("AB|A:2,B:1", Spec((await transition.CreateBundleFromSuggestionAsync(ab)).Value));
        Assert.Equal("General.Conflict", (await transition.CreateBundleFromSuggestionAsync(ab)).FirstError.Code);
        Assert.Equal(["|B:1", "AB|A:4,B:2"], (await transition.GetBundleSuggestionsAsync()).Select(Spec).Order());
    }

    private sealed record Seed(Area Bulk, Area Pick, Zone Legacy, Facility Plant, Zone Target);

    /// <summary>Two legacy areas, a legacy zone, a facility with a target zone, and three locations:
    /// two in (Bulk, Legacy), one in (Pick, no zone).</summary>
    private static async Task<Seed> SeedAsync(ManagerContext ctx)
    {
        var plant = new Facility { Name = "Plant" };
        var target = new Zone { Name = "Target", Type = ZoneType.Pick, Facility = plant };
        var legacy = new Zone { Name = "Legacy", Type = ZoneType.Backstock };
        var bulk = new Area { Id = 1, Name = "Bulk", AreaType = AreaType.Overflow };
        var pick = new Area { Id = 2, Name = "Pick", AreaType = AreaType.Picking };
        ctx.AddRange(plant, target, legacy, bulk, pick);
        ctx.Locations.AddRange(
            new Location { Name = "B1", Area = bulk, Zone = legacy },
            new Location { Name = "B2", Area = bulk, Zone = legacy },
            new Location { Name = "P1", Area = pick });
        await ctx.SaveChangesAsync();
        return new Seed(bulk, pick, legacy, plant, target);
    }

    [Fact]
    public async Task J36_area_mapping_and_area_zone_partitions()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var s = await SeedAsync(ctx);
        var areas = sp.GetRequiredService<IAreaMappingService>();

        // area mappings: one to a facility, then switched to a zone (the facility id is cleared)
        Assert.Equal(2, (await areas.GetUnmappedAreasAsync()).Value.Count);
        var m = (await areas.CreateOrUpdateAsync(s.Bulk.Id, AreaMappedEntityType.Facility, s.Plant.Id, null, "tester")).Value;
        var bulk = await areas.BulkCreateOrUpdateAsync([new() { AreaId = s.Bulk.Id, MappedEntityType = AreaMappedEntityType.Zone, ZoneId = s.Target.Id }], "tester");
        Assert.Equal((m.Id, (Guid?)null, (int?)s.Target.Id), (bulk.Value.Single().Id, bulk.Value.Single().FacilityId, bulk.Value.Single().ZoneId));
        Assert.Equal("Target", (await areas.GetByAreaIdAsync(s.Bulk.Id)).Value!.Zone!.Name);
        Assert.Equal(s.Pick.Id, (await areas.GetUnmappedAreasAsync()).Value.Single().Id);
        Assert.Single((await areas.GetAllAsync()).Value);
        // rules: user, target id, target and area existence, unknown mapping
        Assert.Equal("AreaMapping.UserRequired", (await areas.CreateOrUpdateAsync(s.Pick.Id, AreaMappedEntityType.Zone, null, s.Target.Id, " ")).FirstError.Code);
        Assert.Equal("AreaMapping.FacilityIdRequired", (await areas.CreateOrUpdateAsync(s.Pick.Id, AreaMappedEntityType.Facility, null, null, "t")).FirstError.Code);
        Assert.Equal("AreaMapping.ZoneNotFound", (await areas.CreateOrUpdateAsync(99, AreaMappedEntityType.Zone, null, 999, "t")).FirstError.Code);
        Assert.Equal("AreaMapping.AreaNotFound", (await areas.CreateOrUpdateAsync(99, AreaMappedEntityType.Zone, null, s.Target.Id, "t")).FirstError.Code);
        Assert.False((await areas.DeleteAsync(m.Id)).IsError);
        Assert.Equal(ErrorType.NotFound, (await areas.DeleteAsync(m.Id)).FirstError.Type);

        // area/zone partitions: the location groups, each with its mapping once made
        var zones = sp.GetRequiredService<IAreaZoneMappingService>();
        var parts = (await zones.GetPartitionsAsync()).Value;
        Assert.Equal([("Bulk", "Legacy", 2), ("Pick", (string?)null, 1)], parts.Select(p => (p.AreaName!, p.SourceZoneName, p.LocationCount)));
        Assert.All(parts, p => Assert.Null(p.MappingId));
        var ids = (await zones.BulkCreateOrUpdateAsync(
        [
            new() { AreaId = s.Bulk.Id, SourceZoneId = s.Legacy.Id, MappedEntityType = AreaMappedEntityType.Zone, TargetZoneId = s.Target.Id },
            new() { AreaId = s.Pick.Id, MappedEntityType = AreaMappedEntityType.Facility, FacilityId = s.Plant.Id },
        ], "tester")).Value;
        // the same pair again updates the row
        Assert.Equal(ids[1], (await zones.CreateOrUpdateAsync(s.Pick.Id, null, AreaMappedEntityType.Zone, null, s.Target.Id, "tester")).Value);
        parts = (await zones.GetPartitionsAsync()).Value;
        Assert.Equal([("Target", (string?)null), ("Target", null)], parts.Select(p => (p.TargetZoneName, p.FacilityName)));
        Assert.Equal(ids, parts.Select(p => p.MappingId!.Value));
        // rules: a pair no location carries, unknown source zone, target required, unknown mapping
        Assert.Equal("AreaZoneMapping.PartitionNotFound", (await zones.CreateOrUpdateAsync(s.Pick.Id, s.Legacy.Id, AreaMappedEntityType.Zone, null, s.Target.Id, "t")).FirstError.Code);
        Assert.Equal("AreaZoneMapping.SourceZoneNotFound", (await zones.CreateOrUpdateAsync(s.Pick.Id, 999, AreaMappedEntityType.Zone, null, s.Target.Id, "t")).FirstError.Code);
        Assert.Equal("AreaZoneMapping.TargetZoneIdRequired", (await zones.CreateOrUpdateAsync(s.Pick.Id, null, AreaMappedEntityType.Zone, null, null, "t")).FirstError.Code);
        Assert.Equal("AreaZoneMapping.UserRequired", (await zones.BulkCreateOrUpdateAsync([], "")).FirstError.Code);
        Assert.False((await zones.DeleteAsync(ids[0])).IsError);
        Assert.Equal("AreaZoneMapping.MappingNotFound", (await zones.DeleteAsync(ids[0])).FirstError.Code);
    }
}
