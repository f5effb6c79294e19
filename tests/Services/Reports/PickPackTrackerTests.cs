/*
 * Builds one facility's picking and packing history in a ReportsHost and queries
 * IPickPackTrackerService in its single-pick and packing modes. Seed returns the host and the
 * facility id, and each test disposes the host itself. The first test checks rows, progress, zone
 * split, KPIs, labor and throughput for the seeded work, and the NotFound answers for an unoffered
 * mode or app type. The second checks a labor window with no events and a facility with nothing in
 * it.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;
using ErrorOr;

namespace CYNOTIA.Tests.Services.Reports;

/// <summary>J50 pick-pack tracker over recorded picks and packs through IPickPackTrackerService, with the
/// sources the services assembly ships (single pick, packing) and the labor adapter; all EF LINQ, runs on SQLite.</summary>
public class PickPackTrackerTests
{
    private static (ReportsHost Host, Guid FacilityId) Seed()
    {
        var host = new ReportsHost();
        // Every timestamp is relative to the current time. The events therefore fall two to three
        // hours back and the ship-by is a day past whenever the test runs, and the one-hour window
        // in the second test relies on this.
        var now = DateTime.UtcNow;
        var (ann, bob, tab) = (new User { UserName = "ann" }, new User { UserName = "bob" }, new Device { Name = "TAB-1" });
        var facility = new Facility { Name = "WH1", TimeZoneId = "UTC" };
        var location = new Location { Name = "A-01", DisplayName = "A-01", Zone = new Zone { Name = "Z1" } };
        var item = new ItemMaster { ItemNumber = "SKU-1" };
        var order = new SalesOrder { OrderNumber = "SO-1", ShipByUtc = now.AddDays(-1), Client = new Client { ClientName = "Acme" } };
        var (orderLine1, orderLine2) = (new ItemOrderLine { Order = order, ItemMaster = item, Quantity = 5 }, new ItemOrderLine { Order = order, ItemMaster = item, Quantity = 3 });
        var ticket = new PickTicket { PickTicketNumber = "SO-1-PT-1", Order = order, Facility = facility, Status = PickTicketStatus.InProgress, InProgressUtc = now.AddHours(-3) };
        var line1 = new PickTicketLine { OrderLine = orderLine1, ItemMaster = item, Quantity = 5, PickLocation = location, PickStatus = PickStatus.Picked, Device = tab };
        var line2 = new PickTicketLine { OrderLine = orderLine2, ItemMaster = item, Quantity = 3, PickLocation = location, PickStatus = PickStatus.PartiallyPicked };
        ticket.PickTicketLines.AddRange([line1, line2]);
        var consolidation = new FulfillableConsolidation { Order = order, Facility = facility, Status = PickTicketConsolidationStatus.Available };
        var packLine = new FulfillableConsolidationLine { Consolidation = consolidation, PickTicketLine = line1, ItemMaster = item, Quantity = 5, PackStatus = PackStatus.Packed };
        var package = new ShippingPackage { PackageNumber = 1, Label = "BOX-1", TrackingNumber = "1Z99", OrderFulfillment = new OrderFulfillment { Order = order, FulfillableConsolidation = consolidation } };
        package.ShippingPackageItems.Add(new ShippingPackageItem { FulfillableConsolidationLine = packLine, Quantity = 5 });
        host.Seed(ann, bob, tab, facility, location, item, order, orderLine1, orderLine2, ticket, consolidation, packLine, package,
            new Pick { PickTicketLine = line1, User = ann, Device = tab, Quantity = 2, CreatedDateTime = now.AddHours(-3) },
            new Pick { PickTicketLine = line1, User = ann, Device = tab, Quantity = 3, CreatedDateTime = now.AddHours(-2.5) },
            new Pick { PickTicketLine = line2, User = ann, Device = tab, Quantity = 1, CreatedDateTime = now.AddHours(-2.5) },
            new Pack { FulfillableConsolidationLine = packLine, ShippingPackage = package, User = bob, Quantity = 5, CreatedDateTime = now.AddHours(-2) });
        // facility.Id was assigned when the rows were added and stays on the object after the seed
        // clears the tracker.
        return (host, facility.Id);
    }

    [Fact]
    public async Task J50_tracker_over_recorded_picks_and_packs()
    {
        var (host, facilityId) = Seed();
        using var _ = host;
        var tracker = host.Get<IPickPackTrackerService>();
        // These are the two modes offered for this app type. BatchPick is not among them, and the
        // NotFound check at the end relies on that.
        Assert.Equal([PickPackTrackerMode.SinglePick, PickPackTrackerMode.Packing], tracker.AvailableModes(TabletAppType.CynotiaFulfillment));

        var picks = (await tracker.GetPickPackTrackerAsync(new() { Mode = PickPackTrackerMode.SinglePick, FacilityIds = [facilityId] }, TabletAppType.CynotiaFulfillment, true)).Value;
        var row = Assert.Single(picks.Rows);
        // In single-pick mode a row is one picker: Number holds the user name and Scope holds the
        // order number.
        Assert.Equal(("ann", "SO-1", "Acme", "picker"), (row.Number, row.Scope, row.Customer, picks.RowNoun));
        // Required 5 + 3, done 5 + 1: the ticket is open while line 2 is partly picked.
        Assert.Equal((1, 0, 2, 1, 8, 6), (row.Progress.OrdersTotal, row.Progress.OrdersDone, row.Progress.LinesTotal, row.Progress.LinesDone, row.Progress.UnitsRequired, row.Progress.UnitsDone));
        var zone = Assert.Single(picks.ZoneSplit);
        Assert.Equal(("Z1", "ann", "TAB-1"), (zone.Label, Assert.Single(zone.Users), Assert.Single(zone.Devices)));
        // queued counts the one open ticket, shipPast counts the order whose ship-by is a day
        // gone, and done counts the 6 picked units.
        Assert.Equal([("queued", 1), ("shipPast", 1), ("done", 6)], picks.Kpis.Take(3).Select(k => (k.Key, k.Value)));
        // Labor covers packs as well as picks, even in pick mode. ann has 3 pick events for 6
        // units on TAB-1, and bob has one pack of 5 with no device. OrderBy fixes the order for
        // the comparison.
        Assert.Equal([("ann", "TAB-1", "Pick", 3, 6), ("bob", null, "Pack", 1, 5)], picks.Labor.Select(l => (l.User, l.Device, l.Scope, l.Events, l.Units)).OrderBy(l => l.User));
        // Throughput has one series per zone, and its values sum to the 6 picked units.
        Assert.Equal([("Z1", 6)], picks.Throughput.Series.Select(s => (s.Label, s.Values.Sum())));

        // The third argument is false here and HasLabor comes back false, while the single-pick
        // call passed true and got labor rows.
        var packs = (await tracker.GetPickPackTrackerAsync(new() { Mode = PickPackTrackerMode.Packing, FacilityIds = [facilityId] }, TabletAppType.CynotiaFulfillment, false)).Value;
        var order = Assert.Single(packs.Rows);
        // In packing mode a row is an order: Scope holds the facility name and Status holds the
        // consolidation status name.
        Assert.Equal(("SO-1", "Acme", "WH1", nameof(PickTicketConsolidationStatus.Available)), (order.Number, order.Customer, order.Scope, order.Status));
        Assert.Equal((1, 1, 1, 5, 5), (order.Progress.OrdersDone, order.Progress.LinesTotal, order.Progress.LinesDone, order.Progress.UnitsRequired, order.Progress.UnitsDone));
        var box = Assert.Single(order.Breakdown);
        // Each box is a breakdown entry labeled with its label and tracking number, and it carries
        // the packer.
        Assert.Equal(("BOX-1 - 1Z99", 5, "bob"), (box.Label, box.Progress.UnitsDone, Assert.Single(box.Users)));
        Assert.Equal([("awaiting-allocation", 0), ("done", 5)], packs.Kpis.Take(2).Select(k => (k.Key, k.Value)));
        Assert.False(packs.HasLabor);

        // BatchPick is not offered for this app type, so asking for it gives NotFound.
        Assert.Equal(ErrorType.NotFound, (await tracker.GetPickPackTrackerAsync(new() { Mode = PickPackTrackerMode.BatchPick }, TabletAppType.CynotiaFulfillment, true)).FirstError.Type);
        // The WmsFusion app type with a default request gives NotFound as well.
        Assert.Equal(ErrorType.NotFound, (await tracker.GetPickPackTrackerAsync(new(), TabletAppType.WmsFusion, true)).FirstError.Type);
    }

    [Fact]
    public async Task J50_tracker_range_with_nothing_in_it()
    {
        var (host, _) = Seed();
        using var __ = host;
        var tracker = host.Get<IPickPackTrackerService>();

        // The last hour holds no pick or pack: the open work still shows, the labor and throughput are empty.
        var lastHour = (await tracker.GetPickPackTrackerAsync(new() { Mode = PickPackTrackerMode.SinglePick, LaborWindowHours = 1 }, TabletAppType.CynotiaFulfillment, true)).Value;
        Assert.Single(lastHour.Rows);
        // With no event in the window there is no labor and no throughput series, and the rate is
        // 0.
        Assert.Equal((false, 0, 0), (lastHour.HasLabor, lastHour.Throughput.Series.Count, lastHour.Kpis.Single(k => k.Key == "rate").Value));

        // A warehouse with nothing in it: no rows and nothing queued.
        var other = (await tracker.GetPickPackTrackerAsync(new() { Mode = PickPackTrackerMode.SinglePick, FacilityIds = [Guid.NewGuid()] }, TabletAppType.CynotiaFulfillment, true)).Value;
        // A random facility id matches nothing: no rows, no required units and a queued count of
        // 0.
        Assert.Equal((0, 0, 0), (other.Rows.Count, other.Overall.UnitsRequired, other.Kpis.Single(k => k.Key == "queued").Value));
        // Packing mode likewise gives no rows for an unknown facility.
        Assert.Empty((await tracker.GetPickPackTrackerAsync(new() { Mode = PickPackTrackerMode.Packing, FacilityIds = [Guid.NewGuid()] }, TabletAppType.CynotiaFulfillment, true)).Value.Rows);
    }
}
