using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;
using ErrorOr;

namespace CYNOTIA.Tests.Services.Reports;

/// <summary>J50 pick-pack tracker over recorded picks and packs (EF LINQ, runs on SQLite). The two
/// shipped tracker sources are left out of the build (README: written against another model), so
/// no (world, mode) cell resolves and the tracker service answers NotFound; the labor adapter runs.</summary>
public class PickPackTrackerTests
{
    [Fact]
    public async Task J50_tracker_labor_and_throughput_over_recorded_picks_and_packs()
    {
        using var host = new ReportsHost();
        var now = DateTime.UtcNow;
        var hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc);
        var (ann, bob, tab) = (new User { UserName = "ann" }, new User { UserName = "bob" }, new Device { Name = "TAB-1" });
        var item = new ItemMaster { ItemNumber = "SKU-1" };
        var order = new SalesOrder { OrderNumber = "SO-1" };
        var orderLine = new ItemOrderLine { Order = order, ItemMaster = item, Quantity = 5 };
        var ticket = new PickTicket { PickTicketNumber = "SO-1-PT-1", Order = order };
        var line = new PickTicketLine { OrderLine = orderLine, ItemMaster = item, Quantity = 5 };
        ticket.PickTicketLines.Add(line);
        var consolidation = new FulfillableConsolidation { Order = order };
        var packLine = new FulfillableConsolidationLine { Consolidation = consolidation, PickTicketLine = line, ItemMaster = item, Quantity = 5 };
        host.Seed(ann, bob, tab, item, order, orderLine, ticket, consolidation, packLine,
            new Pick { PickTicketLine = line, User = ann, Device = tab, Quantity = 2, CreatedDateTime = hour },
            new Pick { PickTicketLine = line, User = ann, Device = tab, Quantity = 3, CreatedDateTime = hour.AddMinutes(30) },
            new Pick { PickTicketLine = line, User = ann, Device = tab, Quantity = 9, CreatedDateTime = now.AddDays(-2) },
            new Pack { FulfillableConsolidationLine = packLine, User = bob, Quantity = 5, CreatedDateTime = hour.AddMinutes(40) });
        var labor = new PickPackTrackerLaborSource(host.Db);
        var resolver = new PickPackTrackerSourceResolver([], [labor]);
        var data = new ReportPickPackTrackerFormData();

        var facts = (await resolver.ResolveLabor(TabletAppType.CynotiaFulfillment).Value.GetLaborAsync(data, now.AddHours(-8), now.AddHours(1))).Value;
        Assert.Equal([("ann", "TAB-1", "Pick", 2, 5), ("bob", null, "Pack", 1, 5)], facts.Select(f => (f.User, f.Device, f.Scope, f.Events, f.Units)));
        Assert.Equal(TimeSpan.FromMinutes(30), facts[0].LastActivityUtc - facts[0].FirstActivityUtc);
        var throughput = (await labor.GetThroughputAsync(data, now.AddHours(-8), now.AddHours(1))).Value;
        Assert.Equal([("Pack", 5), ("Pick", 5)], throughput.Select(t => (t.Stage, t.Units)));
        Assert.All(throughput, t => Assert.Equal(hour, t.HourUtc));
        var otherFacility = new ReportPickPackTrackerFormData { FacilityIds = [Guid.NewGuid()] };
        Assert.Empty((await labor.GetLaborAsync(otherFacility, now.AddHours(-8), now.AddHours(1))).Value);

        var tracker = new PickPackTrackerService(host.Db, resolver);
        Assert.Empty(tracker.AvailableModes(TabletAppType.CynotiaFulfillment));
        Assert.Equal(ErrorType.NotFound, (await tracker.GetPickPackTrackerAsync(data, TabletAppType.CynotiaFulfillment, true)).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, resolver.ResolveLabor(TabletAppType.WmsFusion).FirstError.Type);
    }
}
