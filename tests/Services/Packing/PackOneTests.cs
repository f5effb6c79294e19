/*
 * Runs the pack-one flow end to end on a context from TestDb. Each test seeds one sales order of 2
 * x SKU1 on a batched pick ticket that has one consolidation line. It then resolves
 * IPackOneService and drives scanning, packing commits, problem picks, unpacking and cancelling.
 * SeedPickedOrder must run before any service call, because the tests read back the single user,
 * the single device and the line ids it saves. Where a test reads state after a service call, it
 * first clears the change tracker and queries with AsNoTracking, so it sees the saved rows and not
 * tracked copies.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.PackOne;
using CYNOTIA.Mgr.Services.PackOne.Models;
using CYNOTIA.Mgr.Services.PackShorts;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Packing;

/// <summary>
/// J44 (IPackOneService) on the SQLite stand-in: one order of 2 units, picked in one batch, is
/// scanned and packed one unit at a time until the package closes.
/// </summary>
public class PackOneTests
{
    /// <summary>
    /// The test's own ManagerContext is registered as a singleton, so the services write through
    /// the same context the test seeds and queries. Services resolved from the root provider give
    /// one instance of each scoped registration per test.
    /// </summary>
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ctx);
        services.AddScoped<IPackShortService, PackShortService>();
        services.AddScoped<IPackOneService, PackOneService>();
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// AddRange also tracks every entity reachable through navigations from the ones passed in.
    /// Without the loop below, a required string that the test never set would reach SaveChanges as
    /// null.
    /// </summary>
    private static void Seed(ManagerContext ctx, params object[] entities)
    {
        ctx.AddRange(entities);
        foreach (var entry in ctx.ChangeTracker.Entries())
        {
            // Only string properties that the model marks non-nullable and that are still null get
            // replaced. Any value the test set explicitly stays as given.
            foreach (var p in entry.Properties.Where(p => p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null))
            {
                p.CurrentValue = string.Empty;
            }
        }
        ctx.SaveChanges();
        // Detaching everything after the save makes later service calls load fresh instances from
        // the database instead of reusing the test's objects.
        ctx.ChangeTracker.Clear();
    }

    /// <summary>A sales order of 2 x SKU1 on one pick ticket in a batch, consolidated into one line.</summary>
    private static (Guid BatchId, FulfillableConsolidationLine Line) SeedPickedOrder(ManagerContext ctx)
    {
        // User and Device are saved on their own so that each table holds exactly one row, which
        // the tests fetch with Single() for userId and deviceId.
        Seed(ctx, new User(), new Device());
        var batch = new PickTicketBatch();
        var item = new ItemMaster { ItemNumber = "SKU1" };
        var order = new SalesOrder { OrderNumber = "SO-1" };
        var orderLine = new ItemOrderLine { LineNumber = 1, Quantity = 2, ItemMaster = item };
        order.OrderLines.Add(orderLine);
        var ticket = new PickTicket { Order = order, PickTicketNumber = "SO-1-PT-1", TicketNumber = 1, Batch = batch };
        var ticketLine = new PickTicketLine { PickTicket = ticket, OrderLine = orderLine, ItemMaster = item, LineNumber = 1, Quantity = 2 };
        var consolidation = new FulfillableConsolidation { Order = order, ConsolidationNumber = 1, PickTicketConsolidationNumber = "C1" };
        ticket.PickTicketConsolidation = consolidation;
        var line = new FulfillableConsolidationLine { Consolidation = consolidation, PickTicketLine = ticketLine, ItemMaster = item, LineNumber = 1, Quantity = 2 };
        // Only four roots are passed. The item, pick ticket, order line and consolidation are
        // reached through navigations and saved with them. batch.Id and line.Id are read only
        // after this call.
        Seed(ctx, batch, order, ticketLine, line);
        // The returned line is detached once Seed returns, so the tests use only its Id and
        // ConsolidationId.
        return (batch.Id, line);
    }

    /// <summary>
    /// Packs one unit per commit. The first Qty 1 opens a package but leaves the line incomplete.
    /// The second, given that package's id, brings packed to 2 of 2, closes the package and fires
    /// the print callback once.
    /// </summary>
    [Fact]
    public async Task J44_pack_one_scans_and_packs_an_order_until_the_package_closes()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (batchId, line) = SeedPickedOrder(ctx);
        var service = sp.GetRequiredService<IPackOneService>();
        int userId = ctx.Users.Single().Id, deviceId = ctx.Devices.Single().Id;

        var orders = (await service.GetPackOneConsolidationsByBatchIdAsync(batchId)).Value.ToList();
        // Expected comes from the consolidation line's quantity of 2, and nothing is packed yet.
        Assert.Equal(("SKU1", 2, 0), (orders.Single().ItemNumber, orders.Single().ExpectedQuantity, orders.Single().PackedQuantity));

        // The scan is lowercase and padded with spaces, yet it still resolves to the SKU1 line, so
        // matching ignores case and surrounding whitespace.
        var scanned = (await service.PackoutScanAsync(batchId, " sku1 ")).Value.Single();
        Assert.Equal(line.Id, scanned.ConsolidationLineId);

        // Collects every (deviceId, packageId) pair that the service hands to the callback.
        var printed = new List<(int, Guid)>();
        var data = new PackOnePackData { ConsolidationId = scanned.ConsolidationId, ConsolidationLineId = scanned.ConsolidationLineId, ItemId = scanned.ItemId, Qty = 1 };
        var first = (await service.CommitPackOnePackAsync(userId, deviceId, data, (d, p) => printed.Add((d, p)))).Value;
        Assert.False(first.IsPackedComplete);
        Assert.Empty(printed);

        // Reusing the first commit's package id puts the second unit in the same package, which is
        // why exactly one package is found later.
        data.ShippingPackageId = first.ShippingPackageId;
        var second = (await service.CommitPackOnePackAsync(userId, deviceId, data, (d, p) => printed.Add((d, p)))).Value;
        Assert.True(second.IsPackedComplete);
        Assert.Equal((2, 2, 2), (second.LinePackedQuantity, second.LineExpectedQuantity, second.ConsolidationPackedQuantity));
        // The callback fired only on the closing commit, with the given device and the package
        // opened by the first commit.
        Assert.Equal((deviceId, first.ShippingPackageId), printed.Single());

        ctx.ChangeTracker.Clear();
        Assert.Equal(PackStatus.Packed, ctx.FulfillableConsolidationLines.AsNoTracking().Single().PackStatus);
        Assert.Equal(ShippingPackageStatus.Closed, ctx.ShippingPackages.AsNoTracking().Single().Status);
        var packages = (await service.GetShippingPackagesAsync(scanned.ConsolidationId)).Value;
        // The two units from two separate commits both sit in that one package, so its item
        // quantities sum to 2.
        Assert.Equal(2, packages.Single().ShippingPackageItems.Sum(i => i.Quantity));

        // Unpacking returns the line to NotPacked and removes the package.
        Assert.False((await service.UnpackPackOneConsolidationAsync(userId, deviceId, scanned.ConsolidationId)).IsError);
        ctx.ChangeTracker.Clear();
        Assert.Equal(PackStatus.NotPacked, ctx.FulfillableConsolidationLines.AsNoTracking().Single().PackStatus);
        Assert.False(ctx.ShippingPackages.Any());
    }

    /// <summary>
    /// Invalid input is rejected with distinct codes. An unmatched scan gives NotFound and a blank
    /// scan gives Validation. A quantity above the 2 picked gives Validation and creates no
    /// package. An unknown line id gives NotFound.
    /// </summary>
    [Fact]
    public async Task J44_pack_one_refuses_more_than_was_picked_and_unknown_scans()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (batchId, line) = SeedPickedOrder(ctx);
        var service = sp.GetRequiredService<IPackOneService>();
        int userId = ctx.Users.Single().Id, deviceId = ctx.Devices.Single().Id;

        Assert.Equal("General.NotFound", (await service.PackoutScanAsync(batchId, "NOPE")).FirstError.Code);
        // A single space counts as blank, unlike the padded scan in the first test, which still
        // has text once trimmed.
        Assert.Equal("General.Validation", (await service.PackoutScanAsync(batchId, " ")).FirstError.Code);

        var tooMany = new PackOnePackData { ConsolidationId = line.ConsolidationId, ConsolidationLineId = line.Id, Qty = 3 };
        // No print callback is passed, since this commit is expected to fail.
        Assert.Equal("General.Validation", (await service.CommitPackOnePackAsync(userId, deviceId, tooMany, null)).FirstError.Code);
        // Shows that the rejected commit left no package behind.
        Assert.False(ctx.ShippingPackages.Any());

        var unknownLine = new PackOnePackData { ConsolidationId = line.ConsolidationId, ConsolidationLineId = Guid.NewGuid(), Qty = 1 };
        Assert.Equal("General.NotFound", (await service.CommitPackOnePackAsync(userId, deviceId, unknownLine, null)).FirstError.Code);
    }

    /// <summary>
    /// A problem pick of 1 against an expected 2 shorts the line, so only 1 remains to pack. Qty 2
    /// is then refused, Qty 1 completes the pack, and the line ends PackedWithShortPacks.
    /// </summary>
    [Fact]
    public async Task J44_a_problem_pick_shorts_the_line_so_packing_the_rest_completes_it()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (_, line) = SeedPickedOrder(ctx);
        var service = sp.GetRequiredService<IPackOneService>();
        int userId = ctx.Users.Single().Id, deviceId = ctx.Devices.Single().Id;
        // The problem-pick data refers to the reason code by id, so the row must exist first.
        var reason = new ReasonCode();
        Seed(ctx, reason);

        var shorted = await service.RecordPackOneProblemPicksAsync(userId, deviceId, new RecordPackOneProblemPicksData
        {
            ConsolidationId = line.ConsolidationId,
            ReasonCodeId = reason.Id,
            Entries = [new RecordPackOneProblemPickEntry { EntryId = Guid.NewGuid(), ConsolidationLineId = line.Id, ExpectedQuantity = 2, Quantity = 1 }],
        });
        // One entry gives one outcome. Success is per entry, and IsPackedComplete is still false
        // because nothing has been packed.
        Assert.True(shorted.Value.Outcomes.Single().Success);
        Assert.False(shorted.Value.IsPackedComplete);

        var data = new PackOnePackData { ConsolidationId = line.ConsolidationId, ConsolidationLineId = line.Id, Qty = 2 };
        // Worked: 2 picked minus 1 shorted leaves 1, so asking for 2 exceeds it.
        Assert.Equal("General.Validation", (await service.CommitPackOnePackAsync(userId, deviceId, data, null)).FirstError.Code);
        data.Qty = 1;
        // Packing the remaining 1 makes packed 1 plus shorted 1 equal the expected 2, so the pack
        // completes.
        Assert.True((await service.CommitPackOnePackAsync(userId, deviceId, data, null)).Value.IsPackedComplete);
        ctx.ChangeTracker.Clear();
        Assert.Equal(PackStatus.PackedWithShortPacks, ctx.FulfillableConsolidationLines.AsNoTracking().Single().PackStatus);

        // A packed consolidation is no longer in flight, so it can't be cancelled.
        Assert.Equal("General.Conflict", (await service.CancelConsolidationAsync(userId, line.ConsolidationId)).FirstError.Code);
    }
}
