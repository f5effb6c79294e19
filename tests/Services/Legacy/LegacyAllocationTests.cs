/*
 * Tests the legacy allocation strategies by registering one strategy type per test as
 * ILegacyAllocationService in a LegacyHost. Seed sets up one item, A, with stock in two locations
 * whose allocation sequences favour L2. Each test imports one-line orders and allocates them. It
 * then reads each line's pick location back from the database without tracking. The home strategy
 * is also unallocated, and the min-grab strategy is run through both its synchronous and
 * asynchronous line entry points.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using Microsoft.EntityFrameworkCore;

#pragma warning disable CS0618

namespace CYNOTIA.Tests.Services.Legacy;

/// <summary>J53 legacy allocation on the SQLite stand-in, by the home-location and the inventory
/// strategies; the base collects an order's or a batch's lines and unallocates unpicked lines.</summary>
public class LegacyAllocationTests
{
    /// <summary>
    /// L1 has AllocationSequence 2 and L2 has 1, so L2 ranks first wherever the lower sequence
    /// wins. The locations are saved before the inventory rows so their Ids exist. The item's home
    /// location is set to L1 in the second save.
    /// </summary>
    private static (LegacyHost Host, ItemMaster Item, Location L1, Location L2, int Unknown) Seed<T>(int l1Qty, int l2Qty)
    {
        var host = new LegacyHost(typeof(T));
        var item = host.Items("A")[0];
        var l1 = new Location { Name = "L1", DisplayName = "L1", AllocationSequence = 2 };
        var l2 = new Location { Name = "L2", DisplayName = "L2", AllocationSequence = 1 };
        host.Db.Locations.AddRange(l1, l2);
        host.Db.SaveChanges();
        host.Db.Inventories.AddRange(
            new Inventory { ItemMasterId = item.Id, LocationId = l1.Id, Quantity = l1Qty, CreateDateTime = DateTime.UtcNow },
            new Inventory { ItemMasterId = item.Id, LocationId = l2.Id, Quantity = l2Qty, CreateDateTime = DateTime.UtcNow });
        item.HomeLocationId = l1.Id;
        host.Db.SaveChanges();
        int unknown = host.Get<ILegacyLocationService>().GetUnknownLocationId();
        return (host, item, l1, l2, unknown);
    }

    /// <summary>
    /// Reads untracked so the pick locations come from the database, not from entities the services
    /// may still hold. The results are ordered by line number.
    /// </summary>
    private static List<int?> PickLocations(LegacyHost host, int orderId) =>
        host.Db.OrderDetails.AsNoTracking().Where(d => d.OrderHeaderId == orderId).OrderBy(d => d.LineNumber).Select(d => d.PickLocationId).ToList();

    [Fact]
    public async Task Home_strategy_sends_lines_to_the_item_home_location()
    {
        // Neither location holds stock, yet the home strategy still sends the line to L1, the
        // item's home.
        var (host, item, l1, _, _) = Seed<LegacyAllocationHomeService>(0, 0);
        using var _h = host;
        int order = (await host.OrdersAsync("A", "O1"))[0];
        var allocation = host.Get<ILegacyAllocationService>();

        Assert.Single(await allocation.AllocateOrderAsync(order));
        Assert.Equal([l1.Id], PickLocations(host, order));

        await allocation.UnallocateOrderAsync(order);
        // Unallocating clears the line's pick location back to null.
        Assert.Equal([null], PickLocations(host, order));
    }

    [Fact]
    public async Task Inventory_strategy_takes_the_lowest_allocation_sequence_and_sends_short_lines_to_unknown()
    {
        // Each location holds one unit and each order needs one. O1 takes L2 (sequence 1) and O2
        // takes L1 (sequence 2). O3 finds nothing left and goes to the unknown location.
        var (host, _, l1, l2, unknown) = Seed<LegacyAllocationInventoryService>(1, 1);
        using var _h = host;
        var ids = await host.OrdersAsync("A", "O1", "O2", "O3");
        var allocation = host.Get<ILegacyAllocationService>();

        // Orders are allocated one by one in id order. Each allocation sees the stock the earlier
        // ones took.
        foreach (var id in ids) await allocation.AllocateOrderAsync(id);

        Assert.Equal([l2.Id], PickLocations(host, ids[0]));
        Assert.Equal([l1.Id], PickLocations(host, ids[1]));
        Assert.Equal([unknown], PickLocations(host, ids[2]));
    }

    [Fact]
    public async Task Min_grab_strategy_takes_the_first_location_that_covers_the_whole_need()
    {
        // L1 holds 5 and L2 holds 1, and the order needs 3. L2 comes first by sequence but cannot
        // cover 3, so the line goes to L1.
        var (host, _, l1, _, _) = Seed<LegacyAllocationMinGrabService>(5, 1);
        using var _h = host;
        Assert.False((await host.Get<ILegacyOrderService>().ImportAsync(new() { OrderNumber = "O1", OrderLines = [new() { ItemNumber = "A", Quantity = 3 }] })).IsError);
        int order = host.Db.OrderHeaders.Single().Id;

        await host.Get<ILegacyAllocationService>().AllocateOrderAsync(order);
        Assert.Equal([l1.Id], PickLocations(host, order));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Min_grab_strategy_saves_whole_fit_lines_and_gives_the_next_line_other_stock(bool async)
    {
        // L1 holds 3 and L2 holds 5. O1 needs 5, and L2 covers it. O2 then needs 2. L2 has nothing
        // left for it, so it takes L1, which still holds 3.
        var (host, _, l1, l2, _) = Seed<LegacyAllocationMinGrabService>(3, 5);
        using var _h = host;
        foreach (var (number, qty) in new[] { ("O1", 5), ("O2", 2) })
            Assert.False((await host.Get<ILegacyOrderService>().ImportAsync(new() { OrderNumber = number, OrderLines = [new() { ItemNumber = "A", Quantity = qty }] })).IsError);
        var lines = host.Db.OrderDetails.OrderBy(d => d.Id).Select(d => d.Id).ToList();
        var allocation = host.Get<ILegacyAllocationService>();

        // The same expectation is checked through both the asynchronous and the synchronous line
        // allocation methods.
        if (async) await allocation.AllocateOrderLinesAsync(lines);
        else allocation.AllocateOrderLines(lines);

        // Pairs of quantity and pick location, in line id order, must be (5, L2) and then (2, L1).
        Assert.Equal<(int, int?)>([(5, l2.Id), (2, l1.Id)], host.Db.OrderDetails.AsNoTracking().OrderBy(d => d.Id).AsEnumerable().Select(d => (d.Quantity, d.PickLocationId)));
    }
}
