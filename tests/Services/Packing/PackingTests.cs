/*
 * Packing service tests drive a picked order through the packing flow and check the rows it
 * stores. Build wires the real services around the test's one ManagerContext, and SeedPickedOrder
 * stores a packer, a device and a consolidated order of 2 x SKU1. Most tests then follow the same
 * order of calls: enter packing (which locks the lines and opens the first package), pack lines
 * into that package, and close it. Services and assertions share the single context. Tests clear
 * its change tracker or read with AsNoTracking, so checks see stored values rather than instances
 * the services still track.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.Devices;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.Packing;
using CYNOTIA.Mgr.Services.Packing.Models;
using CYNOTIA.Mgr.Services.PackOne;
using CYNOTIA.Mgr.Services.PackShorts;
using CYNOTIA.Mgr.Services.PrintJobs;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;
using CYNOTIA.Mgr.Services.ShippingPackages;
using CYNOTIA.Mgr.Services.Tags;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Packing;

/// <summary>
/// J44 (IPackingService) on the SQLite stand-in: a picked order is taken into packing,
/// packed into its shipping package and the package closed.
/// Needs SQL Server (not run here): GetPackingConsolidationsAsync, the scan lookup, projects lists per
/// cart and batch, which translates to SQL APPLY and SQLite refuses.
/// </summary>
public class PackingTests
{
    /// <summary>
    /// Registers the test's context as a singleton, so every service resolved from the returned
    /// provider writes through the same context the test reads from. Tests resolve scoped services
    /// straight from this root provider, so each one lives as long as the provider and is shared by
    /// all calls in a test.
    /// </summary>
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ctx);
        services.AddLogging();
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddScoped<IAppSettingsService, AppSettingsService>();
        services.AddScoped<IUserService, UserService>();
        services.AddSingleton<IDeviceLicenseSource, DeviceLicenseSource>();
        services.AddScoped<IDeviceService, DeviceService>();
        services.AddScoped<ILegacyPrintingService, LegacyPrintingService>();
        services.AddScoped<IFulfillableConsolidationService, FulfillableConsolidationService>();
        services.AddScoped<IFulfillableConsolidationCreateService, FulfillableConsolidationCreateService>();
        services.AddScoped<IAssemblyConsolidationService, AssemblyConsolidationService>();
        services.AddScoped<IOrderFulfillmentService, OrderFulfillmentService>();
        services.AddSalesOrderService();
        services.AddScoped<IPackShortService, PackShortService>();
        services.AddScoped<IPackOneService, PackOneService>();
        services.AddScoped<IPrintJobService, PrintJobService>();
        services.AddScoped<ITagService, TagService>();
        services.AddScoped<IShippingPackageUpdateService, ShippingPackageUpdateService>();
        // Documents go to one fixed folder under the system temp path, and every test run shares
        // it; nothing here removes the files.
        services.AddSingleton<IDocumentBlobStore>(new DocumentBlobStore(Path.Combine(Path.GetTempPath(), "cynotia-packing-blobs")));
        services.AddScoped<IPackingService, PackingService>();
        services.AddScoped<IPickPackTrackerLaborSource, PickPackTrackerLaborSource>();
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Adds the entities, and through their navigation properties the graphs they reach. Before
    /// saving, every tracked required string left null is set to empty, so seeded entities need to
    /// set only the strings a test cares about. Clearing the tracker afterwards makes services load
    /// fresh instances instead of the seeded objects.
    /// </summary>
    private static void Seed(ManagerContext ctx, params object[] entities)
    {
        ctx.AddRange(entities);
        foreach (var p in ctx.ChangeTracker.Entries().SelectMany(e => e.Properties))
        {
            if (p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null)
                p.CurrentValue = string.Empty;
        }
        ctx.SaveChanges();
        ctx.ChangeTracker.Clear();
    }

    /// <summary>
    /// A packer whose group prints on box close, a device, and sales order SO-1 of 2 x SKU1 (1.5 each)
    /// picked on one ticket and consolidated as C1.
    /// </summary>
    private static (int UserId, int DeviceId, FulfillableConsolidationLine Line) SeedPickedOrder(ManagerContext ctx)
    {
        // Every settings object on the group is given. Only PackingSettings departs from its
        // defaults: it turns on auto print when a box is closed, and this is what makes
        // CloseShippingPackageAsync call its print callback in the first test.
        var group = new UserGroup
        {
            Name = "Packers", HomeSettings = new(), ReceivingSettings = new(), ReceivingBlindSettings = new(), ReceivingPutawaySettings = new(),
            PickingSettings = new(), PackingSettings = new() { EnableAutoPrint = true, AutoPrintTrigger = PackingAutoPrintTrigger.BoxClose },
            PackOneSettings = new(), AssemblySettings = new(), ReplenPickSettings = new(), ReplenPutSettings = new(), CycleCountSettings = new(),
            InventoryPullSettings = new(), InventoryPutSettings = new(), InventoryMoveSettings = new(), InventoryBulkMoveSettings = new(),
        };
        var user = new User { UserName = "packer", UserGroup = group };
        var device = new Device { Name = "Bench 1" };
        var item = new ItemMaster { ItemNumber = "SKU1", ItemWeight = 1.5m };
        var order = new SalesOrder { OrderNumber = "SO-1" };
        var orderLine = new ItemOrderLine { LineNumber = 1, Quantity = 2, ItemMaster = item };
        order.OrderLines.Add(orderLine);
        var ticket = new PickTicket { Order = order, PickTicketNumber = "SO-1-PT-1", TicketNumber = 1 };
        var ticketLine = new PickTicketLine { PickTicket = ticket, OrderLine = orderLine, ItemMaster = item, LineNumber = 1, Quantity = 2 };
        var consolidation = new FulfillableConsolidation { Order = order, ConsolidationNumber = 1, PickTicketConsolidationNumber = "C1", Status = PickTicketConsolidationStatus.InProgress };
        ticket.PickTicketConsolidation = consolidation;
        var line = new FulfillableConsolidationLine { Consolidation = consolidation, PickTicketLine = ticketLine, ItemMaster = item, LineNumber = 1, Quantity = 2 };
        // Only the roots are passed; the group, item, ticket and consolidation are reached through
        // navigations. CreateShippingLPN makes entering packing open the first package. Ids are
        // read after Seed has saved, and the returned line is detached but still holds its Id and
        // ConsolidationId.
        Seed(ctx, new AppSettings { CreateShippingLPN = true }, user, device, order, ticketLine, line);
        return (user.Id, device.Id, line);
    }

    [Fact]
    public async Task J44_a_picked_order_is_packed_into_its_shipping_package_and_completed()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (userId, deviceId, line) = SeedPickedOrder(ctx);
        var packing = sp.GetRequiredService<IPackingService>();

        // TotalWeight is 3.0 because the line holds 2 units at an ItemWeight of 1.5. IsSingleSku
        // is true because only SKU1 is on the order.
        var info = (await packing.GetPackingConsolidationInfoAsync(line.ConsolidationId)).Value;
        Assert.Equal(("C1", "SO-1", true, 3.0m), (info.ConsolidationNumber, info.OrderNumber, info.IsSingleSku, info.TotalWeight));

        // Entering packing locks the lines to packing and opens the first package (CreateShippingLPN).
        var entered = (await packing.ConsolidateForPackingAsync(new ConsolidateForPackingRequest
        {
            UserId = userId, DeviceId = deviceId, ConsolidationIds = [line.ConsolidationId],
        })).Value;
        // After entering packing, the line shows all 2 picked units still to pack and none packed.
        Assert.Equal((2, 0), (entered.Lines.Single().Quantity, entered.Lines.Single().PackedQuantity));
        var package = (await packing.GetAllShippingPackagesForConsolidationAsync(line.ConsolidationId)).Value.ShippingPackages.Single();
        // Exactly one package exists, and it is open. Its label is compared as an exact string, so
        // a change to label building breaks this assertion.
        Assert.Equal(("SO-1-OF-1-1", (int)ShippingPackageStatus.Open), (package.Label, package.Status));

        var packed = (await packing.PackConsolidationLinesAsync(deviceId, userId, package.Id,
            [new PackConsolidationLineRequest { ConsolidationLineId = line.Id, QuantityToPack = 2 }])).Value;
        Assert.Equal(2, packed.Single().ShippingPackageItems.Single().Quantity);

        var printed = new List<(int, Guid)>();
        // The callback gets the device id and package id. Because the group prints on box close,
        // closing calls it exactly once, which printed.Single() checks.
        var closed = (await packing.CloseShippingPackageAsync(deviceId, userId, package.Id, (d, p) => printed.Add((d, p)))).Value;
        Assert.True(closed.IsPackedComplete);
        Assert.Equal((deviceId, package.Id), printed.Single());

        // Clears the tracker so the reads below come from the database and not from entities the
        // services left tracked.
        ctx.ChangeTracker.Clear();
        var stored = ctx.ShippingPackages.AsNoTracking().Single();
        // Net weight is 2 packed units x 1.5 = 3.0.
        Assert.Equal((ShippingPackageStatus.Closed, 3.0m), (stored.Status, stored.NetWeight));
        var storedLine = ctx.FulfillableConsolidationLines.AsNoTracking().Single();
        // PackedBy takes the seeded user's UserName.
        Assert.Equal((PackStatus.Packed, true, "packer"), (storedLine.PackStatus, storedLine.PackActive, storedLine.PackedBy));
        Assert.Equal(2, ctx.Packs.AsNoTracking().Single().Quantity);
    }

    /// <summary>Enters packing for the seeded order, so its lines are locked and its first package is open.</summary>
    private static async Task<Guid> EnterPackingAsync(IPackingService packing, int userId, int deviceId, Guid consolidationId)
    {
        // Fails the calling test if entering packing errors. The Single() that follows also fails
        // unless exactly one package was opened for the consolidation.
        Assert.False((await packing.ConsolidateForPackingAsync(new ConsolidateForPackingRequest
        {
            UserId = userId, DeviceId = deviceId, ConsolidationIds = [consolidationId],
        })).IsError);
        return (await packing.GetAllShippingPackagesForConsolidationAsync(consolidationId)).Value.ShippingPackages.Single().Id;
    }

    [Fact]
    public async Task J44_auto_pack_packs_what_is_left_of_an_order_into_a_new_package_and_closes_it()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (userId, deviceId, line) = SeedPickedOrder(ctx);
        var packing = sp.GetRequiredService<IPackingService>();
        // AutoPackAllAsync takes a device entity rather than an id, so the seeded device is loaded
        // untracked.
        var device = ctx.Devices.AsNoTracking().Single();
        var lot = new Lot { LotNumber = "LOT-7" };
        Seed(ctx, lot);
        // ExecuteUpdate writes straight to the database without the change tracker. It sets the
        // lot on every consolidation line (here the only one), so the package item's LotNumber can
        // be checked.
        ctx.FulfillableConsolidationLines.ExecuteUpdate(s => s.SetProperty(l => l.LotId, lot.Id));

        Assert.False((await packing.AutoPackAllAsync([line.ConsolidationId], device, userId)).IsError);

        ctx.ChangeTracker.Clear();
        var package = ctx.ShippingPackages.AsNoTracking().Include(p => p.ShippingPackageItems).Single();
        // Auto pack creates a package labelled from the consolidation number and closes it. It
        // holds both units at 2 x 1.5 = 3.0, and the item carries the lot number set above.
        Assert.Equal(("AutoPack-C1", ShippingPackageStatus.Closed, 3.0m, 2, "LOT-7"), (package.Label, package.Status, package.NetWeight, package.ShippingPackageItems.Single().Quantity, package.ShippingPackageItems.Single().LotNumber));
        Assert.Equal("packer", ctx.FulfillableConsolidationLines.AsNoTracking().Single().PackedBy);
        // Of the history logs, exactly one has status "Verified", and it must be of type
        // VerifyComplete.
        Assert.Equal(HistoryLogRecordType.VerifyComplete, ctx.HistoryLogs.AsNoTracking().Single(h => h.Status == "Verified").Type);
    }

    [Fact]
    public async Task J44_entering_packing_locks_the_lines_to_the_device_so_another_device_gets_no_package_and_the_same_device_reenters()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (userId, deviceId, line) = SeedPickedOrder(ctx);
        var other = new Device { Name = "Bench 2" };
        Seed(ctx, other);
        var packing = sp.GetRequiredService<IPackingService>();

        // The first call, from the seeded user and device, locks the lines to that device.
        Assert.False((await packing.GetPackingConsolidationLinesAsync(new GetPackingConsolidationLinesRequest
            { UserId = userId, DeviceId = deviceId, ConsolidationId = line.ConsolidationId })).IsError);

        // Another device asking for a package on the locked consolidation gets a Conflict. The
        // same device then repeats the first call without error.
        Assert.Equal("General.Conflict", (await packing.CreateShippingPackageAsync(line.ConsolidationId, other.Id)).FirstError.Code);
        Assert.False((await packing.GetPackingConsolidationLinesAsync(new GetPackingConsolidationLinesRequest
            { UserId = userId, DeviceId = deviceId, ConsolidationId = line.ConsolidationId })).IsError);
    }

    [Fact]
    public async Task J44_an_entry_into_packing_that_fails_leaves_the_lines_free_for_another_device()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (userId, deviceId, line) = SeedPickedOrder(ctx);
        var newcomer = new User { UserName = "newcomer" };
        var other = new Device { Name = "Bench 2" };
        Seed(ctx, newcomer, other);
        var packing = sp.GetRequiredService<IPackingService>();

        // The newcomer has no user group, so the call fails with this description. The call after
        // it, from the seeded user and device, must still succeed.
        Assert.Equal("User not assigned to a user group.", (await packing.GetPackingConsolidationLinesAsync(new GetPackingConsolidationLinesRequest
            { UserId = newcomer.Id, DeviceId = other.Id, ConsolidationId = line.ConsolidationId })).FirstError.Description);

        Assert.False((await packing.GetPackingConsolidationLinesAsync(new GetPackingConsolidationLinesRequest
            { UserId = userId, DeviceId = deviceId, ConsolidationId = line.ConsolidationId })).IsError);
    }

    [Fact]
    public async Task J44_packing_a_package_interactively_moves_the_fulfillment_to_in_progress()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (userId, deviceId, line) = SeedPickedOrder(ctx);
        var packing = sp.GetRequiredService<IPackingService>();
        // Packing and then closing without a print callback, through the overload that takes a
        // user name.
        var packageId = await EnterPackingAsync(packing, userId, deviceId, line.ConsolidationId);

        Assert.False((await packing.PackConsolidationLinesAsync(deviceId, userId, packageId,
            [new PackConsolidationLineRequest { ConsolidationLineId = line.Id, QuantityToPack = 2 }])).IsError);
        Assert.False((await packing.CloseShippingPackageAsync(packageId, "packer")).IsError);

        // After an interactive pack and close, the order's single fulfillment is InProgress; the
        // test reads it through TestDb.Second(ctx).
        Assert.Equal(OrderFulfillmentStatus.InProgress, TestDb.Second(ctx).OrderFulfillments.Single().Status);
    }

    [Fact]
    public async Task J50_the_tracker_labor_counts_the_packs_auto_pack_stores()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (userId, _, line) = SeedPickedOrder(ctx);
        // Auto pack stores the Pack rows that the labor source reports on.
        Assert.False((await sp.GetRequiredService<IPackingService>().AutoPackAllAsync([line.ConsolidationId], ctx.Devices.AsNoTracking().Single(), userId)).IsError);

        // The window runs from an hour ago to now, which covers the packs just stored. The first
        // argument is a default request.
        var labor = (await sp.GetRequiredService<IPickPackTrackerLaborSource>().GetLaborAsync(new(), DateTime.UtcNow.AddHours(-1), DateTime.UtcNow)).Value;

        // One labor row: user "packer" on device "Bench 1", scope "Pack", with Units 2, the
        // quantity auto pack packed.
        Assert.Equal(("packer", "Bench 1", "Pack", 2), (labor.Single().User, labor.Single().Device, labor.Single().Scope, labor.Single().Units));
    }

    [Theory]
    [InlineData(true, 2)]
    [InlineData(false, 1)]
    public async Task J44_a_single_package_packing_process_completes_the_fulfillment_before_the_next_package(bool singlePackage, int fulfillments)
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (_, deviceId, line) = SeedPickedOrder(ctx);
        // Attaches a packing process to the tracked consolidation and saves. The tracker is then
        // cleared so the service loads the process from the database.
        ctx.FulfillableConsolidations.Single().PackingProcess = new PackingProcess { Name = "Boxes", SinglePackagePerFulfillment = singlePackage };
        ctx.SaveChanges();
        ctx.ChangeTracker.Clear();
        var packing = sp.GetRequiredService<IPackingService>();

        Assert.False((await packing.CreateShippingPackageAsync(line.ConsolidationId, deviceId)).IsError);
        // The second call returns every package of the consolidation, so the count is 2. With
        // SinglePackagePerFulfillment true, opening the second package completes the first
        // fulfillment and starts another, giving 2 fulfillments with the first Complete. With
        // false, both packages share one fulfillment, which stays Available.
        var packages = (await packing.CreateShippingPackageAsync(line.ConsolidationId, deviceId)).Value;

        Assert.Equal(2, packages.Count);
        ctx.ChangeTracker.Clear();
        var stored = ctx.OrderFulfillments.AsNoTracking().OrderBy(of => of.FulfillmentNumber).ToList();
        Assert.Equal(fulfillments, stored.Count);
        Assert.Equal(singlePackage ? OrderFulfillmentStatus.Complete : OrderFulfillmentStatus.Available, stored[0].Status);
    }

    [Fact]
    public async Task J44_packing_refuses_more_than_was_picked_a_closed_package_and_a_held_consolidation()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (userId, deviceId, line) = SeedPickedOrder(ctx);
        var packing = sp.GetRequiredService<IPackingService>();
        var packageId = await EnterPackingAsync(packing, userId, deviceId, line.ConsolidationId);

        var tooMany = new PackConsolidationLineRequest { ConsolidationLineId = line.Id, QuantityToPack = 3 };
        // Asking to pack 3 when 2 were picked is a Validation error, and no Pack row is written.
        Assert.Equal("General.Validation", (await packing.PackConsolidationLinesAsync(deviceId, userId, packageId, [tooMany])).FirstError.Code);
        Assert.False(ctx.Packs.Any());

        // Once the package is closed, packing even 1 more unit into it is a Conflict.
        Assert.False((await packing.CloseShippingPackageAsync(packageId, "packer")).IsError);
        var one = new PackConsolidationLineRequest { ConsolidationLineId = line.Id, QuantityToPack = 1 };
        Assert.Equal("General.Conflict", (await packing.PackConsolidationLinesAsync(deviceId, userId, packageId, [one])).FirstError.Code);

        // Putting the consolidation on hold makes entering packing fail with
        // Packing.ConsolidationOnHold.
        ctx.FulfillableConsolidations.Single().Status = PickTicketConsolidationStatus.OnHold;
        ctx.SaveChanges();
        Assert.Equal("Packing.ConsolidationOnHold", (await packing.ConsolidateForPackingAsync(new ConsolidateForPackingRequest
        {
            UserId = userId, DeviceId = deviceId, ConsolidationIds = [line.ConsolidationId],
        })).FirstError.Code);
    }

    [Fact]
    public async Task J44_packing_reprints_the_print_jobs_of_a_package()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (userId, deviceId, line) = SeedPickedOrder(ctx);
        var packing = sp.GetRequiredService<IPackingService>();
        var packageId = await EnterPackingAsync(packing, userId, deviceId, line.ConsolidationId);
        // The job is already Printed and its document points at the open package. After
        // reprinting, the job is reported with status Ready.
        var job = new PrintJob
        {
            Status = PrintJobStatus.Printed, PrintedUtc = DateTime.UtcNow,
            Document = new Document { Name = "Label 1", RefNumber = "SO-1-OF-1-1", Kind = DocumentKind.ShippingLabel, DataUrl = "blob://1", ShippingPackageId = packageId },
        };
        Seed(ctx, job);

        var sent = new List<Guid>();
        // The trigger gets one call per reprinted job, carrying that job's id.
        var messages = (await packing.ReprintPackingPrintJobsAsync(deviceId, [job.Id], r => sent.Add(r.PrintJobId))).Value;
        Assert.Equal((job.Id, "Label 1", "SO-1-OF-1-1", nameof(PrintJobStatus.Ready)),
            (messages.Single().PrintJobId, messages.Single().DocumentName, messages.Single().ReferenceNumber, messages.Single().PrintStatus));
        Assert.Equal(job.Id, sent.Single());
        // An empty job list returns no messages and never calls the trigger; a call would fail the
        // test through Assert.Fail.
        Assert.Empty((await packing.ReprintPackingPrintJobsAsync(deviceId, [], _ => Assert.Fail("no trigger"))).Value);
    }

    [Fact]
    public async Task J44_the_packing_lines_carry_the_shipment_details_of_the_consolidations_fulfillment()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (userId, deviceId, line) = SeedPickedOrder(ctx);
        var details = new ShipmentDetails();
        // details.Id is read after Seed has saved the fulfillment, so it holds the stored key.
        Seed(ctx, new OrderFulfillment { OrderId = ctx.Orders.Single().Id, FulfillableConsolidationId = line.ConsolidationId, FulfillmentNumber = 1, OrderFulfillmentNumber = "SO-1-OF-1", ShipmentDetails = details });

        var lines = (await sp.GetRequiredService<IPackingService>().GetPackingConsolidationLinesAsync(new GetPackingConsolidationLinesRequest
            { UserId = userId, DeviceId = deviceId, ConsolidationId = line.ConsolidationId })).Value;

        // The packing line carries the ShipmentDetailsId of the fulfillment tied to the line's
        // consolidation.
        Assert.Equal(details.Id, lines.Lines.Single().ShipmentDetailsId);
    }
}
