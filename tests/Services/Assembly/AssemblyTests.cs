/*
 * Drives the assembly workflow through an AssemblyHost per test. Each host is a fresh in-memory
 * database seeded with a plant, a kit BOM, a work order and a cart, and its services are resolved
 * from one scope. Results are read back through Fresh contexts so the test sees what was saved.
 * The main test follows a kit from a picked ticket through consolidation, run creation, a cart
 * scan, component sourcing and production, and then checks stock moves, consumptions and statuses.
 * The other tests pin the error codes of work stations, consolidations, serial scans, lot scans
 * and unknown runs.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Assembly;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Create;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Create.Models;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Update;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Update.Models;
using CYNOTIA.Mgr.Services.ProductionRuns.Core;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;
using CYNOTIA.Mgr.Services.ProductionRuns.Create;
using CYNOTIA.Mgr.Services.WorkStations.Core;
using CYNOTIA.Mgr.Services.WorkStations.Core.Models;
using CYNOTIA.Tests.Services.Foundation;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Assembly;

/// <summary>
/// J47 on the SQLite stand-in: work stations, assembly consolidations of a work order's picked
/// tickets, and the assembly screens' reads, through the services as a caller builds them. Nothing
/// here needs SQL Server.
/// </summary>
public class AssemblyTests
{
    /// <summary>
    /// Creates a station, assigns the BENCH-1 location to it and signs the seeded user in, checking
    /// each result so that a setup failure does not show up later as a failure of the code under
    /// test. Returns the station's id.
    /// </summary>
    private static async Task<Guid> SignedInStationAsync(AssemblyHost host)
    {
        var stations = host.Get<IWorkStationService>();
        var station = (await stations.CreateAsync(new AddOrUpdateWorkStation { Name = "Bench 1", Description = "", IsActive = true, FacilityId = host.Plant.Id }, "tester")).Value;
        Assert.False((await stations.AssignLocationAsync(station, host.Bench.Id, "tester")).IsError);
        Assert.False((await stations.SetActiveUserAsync(station, host.User.Id)).IsError);
        return station;
    }

    [Fact]
    public async Task J47_consolidation_for_a_work_order_worked_at_a_station()
    {
        // Each test builds its own host, so no data is shared between tests.
        using var host = new AssemblyHost();
        // the picks for 2 kits are on the cart but for one C2; the station's bench holds C2
        var ticket = host.PickedTicket("WO-1-PT-1", host.Cart, (host.C1, 4, null), (host.C2, 1, null));
        // Two kits need 4 C1 and 2 C2; the ticket brings 4 C1 and only 1 C2, so one C2 must come
        // from the 5 placed at the bench.
        await host.StockAsync(host.Bench, host.C2, 5);
        var station = await SignedInStationAsync(host);
        var stations = host.Get<IWorkStationService>();
        // Once a user is signed in at a station, the station is no longer offered as available.
        Assert.Empty(await stations.GetAvailableAssemblyStationsAsync(host.Plant.Id));
        // The scan is trimmed and matched without regard to case, so " bench 1 " finds "Bench 1".
        Assert.Equal(station, (await stations.ResolveAssemblyStationAsync(host.Plant.Id, " bench 1 ")).Value.Id);

        // The consolidation is created from the picked ticket and takes the notes "Rush".
        var consolidationId = (await host.Get<IAssemblyConsolidationCreateService>().CreateAsync(
            new CreateAssemblyConsolidationWithIds { PickTicketIds = [ticket.Id], FacilityId = host.Plant.Id, Notes = "Rush" },
            new CreateAssemblyConsolidationConfig(), "tester")).Value;
        // The run is created for the work order; its id is a nullable value inside the result,
        // hence Value!.Value.
        var runId = (await host.Get<IProductionRunCreateService>().CreateForWorkOrderAsync(host.WorkOrder.Id, "tester")).Value!.Value;

        using (var db = host.Fresh())
        {
            var consolidation = db.AssemblyConsolidations.Include(c => c.Lines).Single(c => c.Id == consolidationId);
            // The consolidation's number is the work order number followed by PTC-1, and it starts
            // in Draft with the given notes.
            Assert.Equal(("WO-1-PTC-1", PickTicketConsolidationStatus.Draft, "Rush"), (consolidation.PickTicketConsolidationNumber, consolidation.Status, consolidation.Notes));
            // There is one consolidation line per ticket line, in line order: 4 C1 and 1 C2.
            Assert.Equal([4, 1], consolidation.Lines.OrderBy(l => l.LineNumber).Select(l => l.Quantity));
            // Creating the consolidation also links the ticket to it.
            Assert.Equal(consolidationId, db.PickTickets.Single().PickTicketConsolidationId);
        }

        // the cart scan finds the run and the work order it supplies
        var assembly = host.Get<IAssemblyService>();
        // The lower-case "cart-7" finds CART-7, so cart scans also ignore case.
        var work = (await assembly.GetAssemblyWorkItemsAsync(host.User.Id, host.Plant.Id, "cart-7")).Value;
        Assert.Equal(host.Cart.Id, work.CartId);
        var runItem = Assert.Single(work.ProductionRuns);
        // The run is numbered PRODUCTION001 and supplies WO-1.
        Assert.Equal((runId, "PRODUCTION001", "WO-1"), (runItem.Id, runItem.Number, runItem.OrderNumber));
        var kit = Assert.Single(runItem.Kits);
        // The kit line asks for 2 KIT and none have been produced yet.
        Assert.Equal((host.KitLine.Id, "KIT", 2, 0), (kit.OrderLineId, kit.ItemNumber, kit.Quantity, kit.ProducedQuantity));
        Assert.Equal("WO-1", Assert.Single(work.WorkOrders).Number);

        // the line's components: the cart carries 4 C1 and 1 C2, the bench 5 C2
        var inventory = (await assembly.GetProductionLineInventoryAsync(kit.ProductionRunLineId!.Value, host.Cart.Id, station)).Value;
        var c1 = inventory.Components.Single(c => c.ItemMasterId == host.C1.Id);
        var c2 = inventory.Components.Single(c => c.ItemMasterId == host.C2.Id);
        // C1 takes 2 per kit, so 2 kits need 4, and all 4 are on the cart as a single source.
        Assert.Equal((2, 4, 4), (c1.QuantityPerKit, c1.RequiredQuantity, Assert.Single(c1.CartSources).Quantity));
        Assert.Equal((1, "CART-7"), (Assert.Single(c2.CartSources).Quantity, c2.CartSources[0].CartLabel));
        // BENCH-1 is the station's assigned location, so its 5 C2 are listed as a station source
        // next to the cart's 1.
        Assert.Equal(("BENCH-1", 5), (Assert.Single(c2.StationSources).LocationName, c2.StationSources[0].Quantity));

        // two kits built at the station: C1 and one C2 from the cart, the other C2 from the bench
        var generated = await host.Get<IProductionRunService>().GenerateProductionsAsync(new GenerateProductionsRequest
        {
            ProductionRunLineId = kit.ProductionRunLineId.Value,
            Quantity = 2,
            KitDestinationLocationScan = "fg",
            UserId = host.User.Id,
            UpdatedBy = "assembler",
        });
        // Both kits are produced in one call; the destination scan "fg" finds location FG without
        // regard to case.
        Assert.Equal(2, generated.Value.ProducedQuantity);
        // Bench C2 drops from 5 to 4 because only one C2 was missing from the cart, and FG gains
        // the 2 kits.
        Assert.Equal((4, 2), (host.OnHand(host.Bench, host.C2), host.OnHand(host.Finished, host.Kit)));

        using (var db = host.Fresh())
        {
            var consolidation = db.AssemblyConsolidations.Include(c => c.Lines).Single(c => c.Id == consolidationId);
            // Every cart line has been used, so the consolidation is Completed.
            Assert.Equal(PickTicketConsolidationStatus.Completed, consolidation.Status);
#pragma warning disable CS0612 // the cart used up is let go
            // On each line the cart moves to PreviousCartId and the current cart is cleared.
            Assert.All(consolidation.Lines, l => Assert.Equal((null, host.Cart.Id), (l.CurrentCartId, l.PreviousCartId)));
#pragma warning restore CS0612
            // Three consumptions, sorted by item and then with the bench (false) before the cart
            // (true): 4 C1 from the cart, 1 C2 from the bench and 1 C2 from the cart. FromCart is
            // true when the consumption names a consolidation line.
            Assert.Equal([(host.C1.Id, 4, true), (host.C2.Id, 1, false), (host.C2.Id, 1, true)],
                db.AssemblyConsumptions.Select(c => new { c.ItemMasterId, c.Quantity, FromCart = c.AssemblyConsolidationLineId != null })
                    .AsEnumerable().Select(c => (c.ItemMasterId, c.Quantity, c.FromCart)).OrderBy(c => c.ItemMasterId).ThenBy(c => c.FromCart));
            // the production's event went through the mediator: the run and its line are done
            var run = db.ProductionRuns.Include(r => r.Lines).Single();
            // The status handler reached through the mediator sets the run to Completed and its
            // line to Assembled.
            Assert.Equal((ProductionRunStatus.Completed, AssemblyStatus.Assembled), (run.Status, run.Lines.Single().AssemblyStatus));
        }

        // a blank scan lists what is still open: the work order, no longer the completed run
        var open = (await assembly.GetAssemblyWorkItemsAsync(host.User.Id, host.Plant.Id, " ")).Value;
        // A blank scan resolves no cart.
        Assert.Null(open.CartId);
        Assert.Empty(open.ProductionRuns);
        // The completed run is no longer listed, but the work order still is, and it shows its 2
        // produced kits.
        Assert.Equal(2, Assert.Single(Assert.Single(open.WorkOrders).Kits).ProducedQuantity);
        // the completed run is still read by its id
        Assert.Equal(2, Assert.Single((await assembly.GetProductionRunWorkItemAsync(runId)).Value.Kits).ProducedQuantity);
    }

    [Fact]
    public async Task J47_work_station_rules()
    {
        using var host = new AssemblyHost();
        var stations = host.Get<IWorkStationService>();
        // A name of only white space counts as missing, and an unknown facility id is refused.
        ErrorAssert.Fails(await stations.CreateAsync(new AddOrUpdateWorkStation { Name = " ", FacilityId = host.Plant.Id }, "tester"), "WorkStation.NameRequired");
        ErrorAssert.Fails(await stations.CreateAsync(new AddOrUpdateWorkStation { Name = "X", FacilityId = Guid.NewGuid() }, "tester"), "WorkStation.FacilityNotFound");
        var station = (await stations.CreateAsync(new AddOrUpdateWorkStation { Name = "Bench 1", Description = "", IsActive = true, FacilityId = host.Plant.Id }, "tester")).Value;
        // A new station with nobody signed in is listed as available.
        Assert.Equal("Bench 1", Assert.Single(await stations.GetAvailableAssemblyStationsAsync(host.Plant.Id)).Name);
        // The update tries to change the station's type to Packing, which is refused: the type
        // stays as it was created.
        ErrorAssert.Fails(await stations.UpdateAsync(station, new AddOrUpdateWorkStation { Name = "Bench 1", Description = "", Type = WorkStationType.Packing, FacilityId = host.Plant.Id }, "tester"), "WorkStation.TypeCannotChange");
        // A scan that names no station of the facility fails with its own code.
        ErrorAssert.Fails(await stations.ResolveAssemblyStationAsync(host.Plant.Id, "bench 9"), "WorkStation.StationScanNotFound");

        // a location of another facility, or one that does not exist, is refused for the whole batch
        var elsewhere = new Location { Name = "OTHER", DisplayName = "OTHER", Facility = new Facility { Name = "Depot" } };
        host.Seed(elsewhere);
        // One bad id fails the whole list, including the valid bench: first a location of another
        // facility, then 9999, an id that no seeded location has.
        ErrorAssert.Fails(await stations.AssignLocationsAsync(station, [host.Bench.Id, elsewhere.Id], "tester"), "WorkStation.FacilityMismatch");
        ErrorAssert.Fails(await stations.AssignLocationsAsync(station, [host.Bench.Id, 9999], "tester"), "WorkStation.LocationNotFound");

        // one user at a time; an occupied station can't be deleted until it is cleared
        var other = new User { UserName = "other", Active = true };
        host.Seed(other);
        Assert.False((await stations.SetActiveUserAsync(station, host.User.Id)).IsError);
        // While the seeded user is signed in, a second user is refused and the station cannot be
        // deleted.
        ErrorAssert.Fails(await stations.SetActiveUserAsync(station, other.Id), "WorkStation.Occupied");
        ErrorAssert.Fails(await stations.DeleteAsync(station), "WorkStation.Occupied");
        Assert.False((await stations.ClearActiveUserAsync(station)).IsError);
        // After the user is cleared, the station can be deleted.
        Assert.False((await stations.DeleteAsync(station)).IsError);
        // Deleting it a second time fails with NotFound.
        ErrorAssert.Fails(await stations.DeleteAsync(station), "WorkStation.NotFound");
    }

    [Fact]
    public async Task J47_consolidation_rules_update_and_delete()
    {
        using var host = new AssemblyHost();
        var create = host.Get<IAssemblyConsolidationCreateService>();
        var config = new CreateAssemblyConsolidationConfig();
        var first = host.PickedTicket("WO-1-PT-1", host.Cart, (host.C1, 4, null));
        var second = host.PickedTicket("WO-1-PT-2", null, (host.C2, 2, null));

        // An empty request has no ticket ids, and an unknown id is reported as not found.
        ErrorAssert.Fails(await create.CreateAsync(new CreateAssemblyConsolidationWithIds(), config, "tester"), "AssemblyConsolidation.PickTicketIdsRequired");
        ErrorAssert.Fails(await create.CreateAsync(new CreateAssemblyConsolidationWithIds { PickTicketIds = [Guid.NewGuid()] }, config, "tester"), "AssemblyConsolidation.PickTicketNotFound");
        var salesOrder = new SalesOrder { OrderNumber = "SO-1" };
        host.Seed(salesOrder);
        var salesTicket = new PickTicket { PickTicketNumber = "SO-1-PT-1", OrderId = salesOrder.Id };
        host.Seed(salesTicket);
        // A sales-order ticket is refused on its own because of its order type.
        ErrorAssert.Fails(await create.CreateAsync(new CreateAssemblyConsolidationWithIds { PickTicketIds = [salesTicket.Id] }, config, "tester"), "AssemblyConsolidation.OrderTypeMismatch");
        // Together with a work-order ticket, the sales-order ticket is refused because the tickets
        // belong to different orders.
        ErrorAssert.Fails(await create.CreateAsync(new CreateAssemblyConsolidationWithIds { PickTicketIds = [first.Id, salesTicket.Id] }, config, "tester"), "AssemblyConsolidation.PickTicketOrderMismatch");

        // by ticket number (matched as the column collation says: exact on SQLite); a second create with the same ticket is refused
        var consolidationId = (await create.CreateAsync(new CreateAssemblyConsolidationWithNames { PickTicketNumbers = ["WO-1-PT-1"], Facility = "Plant" }, config, "tester")).Value;
        // The ticket already belongs to the consolidation just created, so it cannot be used to
        // start another one.
        ErrorAssert.Fails(await create.CreateAsync(new CreateAssemblyConsolidationWithIds { PickTicketIds = [first.Id] }, config, "tester"), "AssemblyConsolidation.PickTicketAlreadyAttached");

        // attaching the second ticket and projecting it adds its line; projecting again changes nothing
        var service = host.Get<IAssemblyConsolidationService>();
        // Attaching only links the second ticket; its line is added by the projection that
        // follows.
        Assert.False((await service.AttachPickTicketAsync(consolidationId, second.Id)).IsError);
        var projected = (await service.ProjectFromPickTicketAsync(second.Id)).Value;
        // The projection adds the ticket's one line, updates none, and reports which consolidation
        // it went to.
        Assert.Equal((1, 0, consolidationId), (projected.LinesAdded, projected.LinesUpdated, projected.ConsolidationId!.Value));
        // Both later projections find the line already there, so they add and update nothing.
        Assert.Equal((0, 0), ((await service.ProjectFromPickTicketAsync(second.Id)).Value.LinesAdded, (await service.ProjectFromPickTicketAsync(second.Id)).Value.LinesUpdated));
        // Completing a consolidation directly is refused with NotImplemented.
        ErrorAssert.Fails(await service.CompleteAsync(consolidationId), "AssemblyConsolidation.NotImplemented");

        // the update keeps only the first ticket and takes the notes
        Assert.False((await host.Get<IAssemblyConsolidationUpdateService>().UpdateAsync(consolidationId,
            new UpdateAssemblyConsolidationWithIds { PickTicketIds = [first.Id], Notes = "Line 2" }, new UpdateAssemblyConsolidationConfig(), "tester")).IsError);
        using (var db = host.Fresh())
        {
            Assert.Equal("Line 2", db.AssemblyConsolidations.Single().Notes);
            // The update has detached the second ticket, so only the first is still linked, and
            // the new notes are stored.
            Assert.Equal([first.Id], db.PickTickets.Where(p => p.PickTicketConsolidationId == consolidationId).Select(p => p.Id));
        }

        // a consolidation with lines can't be deleted: the lines' foreign key has no cascade (nor on
        // SQL Server); one without lines is, and lets its tickets go
        await Assert.ThrowsAnyAsync<System.Data.Common.DbException>(() => service.DeleteAsync(consolidationId, "tester"));
        // A line of quantity 0 gives the new consolidation no lines, so it is one that can be
        // deleted.
        var unpicked = host.PickedTicket("WO-1-PT-3", null, (host.C1, 0, null));
        var emptyId = (await create.CreateAsync(new CreateAssemblyConsolidationWithIds { PickTicketIds = [unpicked.Id] }, config, "tester")).Value;
        Assert.False((await service.DeleteAsync(emptyId, "tester")).IsError);
        using (var db = host.Fresh())
        {
            // Only the consolidation that has lines remains.
            Assert.Equal([consolidationId], db.AssemblyConsolidations.Select(c => c.Id));
            // The deleted consolidation's ticket is released.
            Assert.Null(db.PickTickets.Single(p => p.Id == unpicked.Id).PickTicketConsolidationId);
        }
        // The deleted id no longer exists, so attaching to it reports NotFound.
        ErrorAssert.Fails(await service.AttachPickTicketAsync(emptyId, second.Id), "AssemblyConsolidation.NotFound");
    }

    [Fact]
    public async Task J47_serial_and_lot_scans_and_unknown_run()
    {
        using var host = new AssemblyHost();
        host.Seed(new Serial { SerialNumber = "SN-1" });
        var assembly = host.Get<IAssemblyService>();
        // A blank serial scan is reported as missing, not as unknown.
        ErrorAssert.Fails(await assembly.ResolveSerialAsync(" "), "Assembly.SerialScanRequired");
        ErrorAssert.Fails(await assembly.ResolveSerialAsync("SN-2"), "Assembly.SerialNotFound");
        // Serial scans are trimmed, so " SN-1 " resolves to the seeded serial.
        Assert.Equal(host.Db.Serials.Single().Id, (await assembly.ResolveSerialAsync(" SN-1 ")).Value);

        ErrorAssert.Fails(await assembly.ResolveOrCreateLotAsync("", null), "Assembly.LotNumberRequired");
        var expires = new DateTime(2030, 1, 31, 0, 0, 0, DateTimeKind.Utc);
        // The first call creates lot L-9 with the expiry date.
        var lotId = (await assembly.ResolveOrCreateLotAsync("L-9", expires)).Value;
        // The second call finds the same lot, and because null is passed, the stored expiry is
        // left as it was.
        Assert.Equal(lotId, (await assembly.ResolveOrCreateLotAsync("L-9", null)).Value);
        Assert.Equal(expires, host.Fresh().Lots.Single(l => l.Id == lotId).ExpirationDate);

        // Random ids match no run and no run line, and each lookup fails with its own code.
        ErrorAssert.Fails(await assembly.GetProductionRunWorkItemAsync(Guid.NewGuid()), "Assembly.ProductionRunNotFound");
        ErrorAssert.Fails(await assembly.GetProductionLineInventoryAsync(Guid.NewGuid(), null, null), "Assembly.ProductionRunLineNotFound");
    }
}
