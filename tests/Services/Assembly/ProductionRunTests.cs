/*
 * Exercises production runs end to end through the services an AssemblyHost resolves: runs are
 * created from the kit order line, components are consumed from stock or from a cart, kits are
 * produced into a finished-goods location, and lines and runs are deleted. Each test builds its
 * own host, seeds stock with StockAsync, gets a run from RunAsync and calls the services in the
 * order the rules need, such as consumption before production and hold before release. Failures
 * are checked by error code through ErrorAssert.Fails. Saved state is read back through contexts
 * from host.Fresh(). Status moves either through service calls or through a
 * ProductionRunStateChangedEvent published on the mediator's IPublisher.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.ProductionRuns;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Create;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Create.Models;
using CYNOTIA.Mgr.Services.ProductionRuns.Core;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;
using CYNOTIA.Mgr.Services.ProductionRuns.Create;
using CYNOTIA.Mgr.Services.ProductionRuns.Update;
using CYNOTIA.Tests.Services.Foundation;
using Mediator;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Tests.Services.Assembly;

/// <summary>
/// J48 on the SQLite stand-in: production runs created from a work order's kit lines and their BOM,
/// consumption and production recorded against stock, and the run status recalculated by the
/// handler the production's event reaches through the generated mediator. Nothing here needs SQL
/// Server.
/// </summary>
public class ProductionRunTests
{
    /// <summary>
    /// Creates a one-line run at the host's plant for `quantity` kits from the kit order line, and
    /// returns the run id with the id of its line. The default of 2 is the whole quantity the kit
    /// line is ordered for, so no quantity is left open on the order line afterwards.
    /// </summary>
    private static async Task<(Guid Run, Guid Line)> RunAsync(AssemblyHost host, int quantity = 2)
    {
        var run = (await host.Get<IProductionRunCreateService>().CreateAsync(
            new CreateProductionRun { FacilityId = host.Plant.Id, Lines = [new() { OrderLineId = host.KitLine.Id, Quantity = quantity }], Notes = "first" }, "planner")).Value;
        // Single holds because the request carries exactly one line.
        return (run, host.Db.ProductionRunLines.Single(l => l.ProductionRunId == run).Id);
    }

    /// <summary>
    /// Only SourceLocationId is set as a source, so this takes the stock path rather than the cart
    /// path, which uses AssemblyConsolidationLineId instead.
    /// </summary>
    private static RecordConsumptionRequest FromStock(AssemblyHost host, Guid line, ItemMaster item, int quantity) =>
        new() { ProductionRunLineId = line, SourceLocationId = host.Stock.Id, ComponentItemMasterId = item.Id, Quantity = quantity, UserId = host.User.Id, UpdatedBy = "assembler" };

    /// <summary>
    /// The scan " fg " has padding and lower case, yet the kits land in host.Finished (see the
    /// OnHand checks), so the destination lookup trims the scan and ignores case.
    /// </summary>
    private static RecordProductionRequest ToFinished(Guid line, int quantity, int? lotId = null) =>
        new() { ProductionRunLineId = line, Quantity = quantity, DestinationLocationScan = " fg ", LotId = lotId, UpdatedBy = "assembler" };

    /// <summary>
    /// Reads through a fresh context so it sees the status the event handler saved. Single on Lines
    /// means it only suits one-line runs.
    /// </summary>
    private static (ProductionRunStatus, AssemblyStatus) Status(AssemblyHost host, Guid run)
    {
        using var db = host.Fresh();
        var loaded = db.ProductionRuns.Include(r => r.Lines).Single(r => r.Id == run);
        return (loaded.Status, loaded.Lines.Single().AssemblyStatus);
    }

    [Fact]
    public async Task J48_run_from_a_bom_consumed_produced_and_recalculated()
    {
        using var host = new AssemblyHost();
        await host.StockAsync(host.Stock, host.C1, 10);
        await host.StockAsync(host.Stock, host.C2, 10);
        var (run, line) = await RunAsync(host);

        using (var db = host.Fresh())
        {
            var created = db.ProductionRuns.Include(r => r.Lines).Single();
            // The first run gets the first generated number and run number 1, starts as Draft and
            // keeps the notes from the create request.
            Assert.Equal(("PRODUCTION001", 1, ProductionRunStatus.Draft, "first"), (created.ProductionRunNumber, created.RunNumber, created.Status, created.Notes));
            var runLine = created.Lines.Single();
            // The line copies the kit item and the kit's BOM version from the order line and
            // starts NotAssembled.
            Assert.Equal((1, 2, host.Kit.Id, host.Version.Id, AssemblyStatus.NotAssembled), (runLine.LineNumber, runLine.Quantity, runLine.ItemMasterId, runLine.SourceItemBomVersionId!.Value, runLine.AssemblyStatus));
        }

        // components for one kit, taken from STOCK
        var service = host.Get<IProductionRunService>();
        // Here 2 of C1 and 1 of C2 cover one kit.
        Assert.False((await service.RecordConsumptionAsync(FromStock(host, line, host.C1, 2))).IsError);
        Assert.False((await service.RecordConsumptionAsync(FromStock(host, line, host.C2, 1))).IsError);
        // Each count is 10 stocked minus what was consumed: 10 − 2 = 8 and 10 − 1 = 9.
        Assert.Equal((8, 9), (host.OnHand(host.Stock, host.C1), host.OnHand(host.Stock, host.C2)));

        // the first kit into FG: the event reaches the status handler through the mediator
        Assert.False((await service.RecordProductionAsync(ToFinished(line, 1))).IsError);
        // Production also moves stock: one kit is now on hand in finished goods.
        Assert.Equal(1, host.OnHand(host.Finished, host.Kit));
        // One of the 2 kits is built, so the line is partial and the run leaves Draft for
        // InProgress.
        Assert.Equal((ProductionRunStatus.InProgress, AssemblyStatus.PartiallyAssembled), Status(host, run));

        // the second kit completes the line and the run
        Assert.False((await service.RecordConsumptionAsync(FromStock(host, line, host.C1, 2))).IsError);
        Assert.False((await service.RecordConsumptionAsync(FromStock(host, line, host.C2, 1))).IsError);
        Assert.False((await service.RecordProductionAsync(ToFinished(line, 1))).IsError);
        // The second kit brings production to 2 of 2, which completes both the line and the run.
        Assert.Equal((ProductionRunStatus.Completed, AssemblyStatus.Assembled), Status(host, run));
        using (var db = host.Fresh())
        {
            var done = db.ProductionRuns.Include(r => r.Lines).Single();
            // The run keeps a timestamp for each status it passed through. The line records
            // completion and who assembled it, taken from UpdatedBy.
            Assert.NotNull(done.InProgressUtc);
            Assert.NotNull(done.CompletedUtc);
            Assert.NotNull(done.Lines.Single().AssemblyCompletedUtc);
            Assert.Equal("assembler", done.Lines.Single().AssembledBy);
        }
        Assert.Equal(2, host.OnHand(host.Finished, host.Kit));
    }

    [Fact]
    public async Task J48_consumption_rules()
    {
        using var host = new AssemblyHost();
        await host.StockAsync(host.Stock, host.C1, 10);
        var (_, line) = await RunAsync(host);
        var service = host.Get<IProductionRunService>();

        // A zero quantity is refused even though the source and item are valid.
        ErrorAssert.Fails(await service.RecordConsumptionAsync(FromStock(host, line, host.C1, 0)), "ProductionRun.QuantityRequired");
        // No source location and no cart supply line are given, so there is nothing to draw from.
        ErrorAssert.Fails(await service.RecordConsumptionAsync(new RecordConsumptionRequest { ProductionRunLineId = line, Quantity = 1 }), "ProductionRun.ConsumptionSourceRequired");
        // A random id matches no run line.
        ErrorAssert.Fails(await service.RecordConsumptionAsync(FromStock(host, Guid.NewGuid(), host.C1, 1)), "ProductionRun.LineNotFound");
        // The kit itself is not a component of its own BOM.
        ErrorAssert.Fails(await service.RecordConsumptionAsync(FromStock(host, line, host.Kit, 1)), "ProductionRun.ComponentNotInBom");
        // the BOM caps C1 at 2 per kit for 2 kits: 4 in all, however it is split
        ErrorAssert.Fails(await service.RecordConsumptionAsync(FromStock(host, line, host.C1, 5)), "ProductionRun.ExcessConsumption");
        // 3 is within the cap of 4.
        Assert.False((await service.RecordConsumptionAsync(FromStock(host, line, host.C1, 3))).IsError);
        // 3 already consumed plus 2 makes 5, which passes 4, so the cap counts earlier
        // consumptions on the line.
        ErrorAssert.Fails(await service.RecordConsumptionAsync(FromStock(host, line, host.C1, 2)), "ProductionRun.ExcessConsumption");
        // stock the location doesn't hold is refused by the inventory service, and nothing is written
        ErrorAssert.Fails(await service.RecordConsumptionAsync(FromStock(host, line, host.C2, 1)), "General.NotFound");
        // Only the single C1 consumption of 3 exists, so the failed C2 request left no row behind.
        Assert.Single(host.Fresh().AssemblyConsumptions);

        // from a cart: no more than what was picked onto it and is still left
        var ticket = host.PickedTicket("WO-1-PT-1", host.Cart, (host.C2, 1, null));
        Assert.False((await host.Get<IAssemblyConsolidationCreateService>().CreateAsync(new CreateAssemblyConsolidationWithIds { PickTicketIds = [ticket.Id] }, new CreateAssemblyConsolidationConfig(), "tester")).IsError);
        var supply = host.Db.AssemblyConsolidationLines.Single().Id;
        // 2 requested against 1 picked.
        ErrorAssert.Fails(await service.RecordConsumptionAsync(new RecordConsumptionRequest { ProductionRunLineId = line, AssemblyConsolidationLineId = supply, Quantity = 2, UpdatedBy = "assembler" }), "ProductionRun.InsufficientCartSupply");
        ErrorAssert.Fails(await service.RecordConsumptionAsync(new RecordConsumptionRequest { ProductionRunLineId = line, AssemblyConsolidationLineId = Guid.NewGuid(), Quantity = 1, UpdatedBy = "assembler" }), "ProductionRun.SupplyLineNotFound");
        // Takes the whole picked quantity of 1.
        Assert.False((await service.RecordConsumptionAsync(new RecordConsumptionRequest { ProductionRunLineId = line, AssemblyConsolidationLineId = supply, Quantity = 1, UpdatedBy = "assembler" })).IsError);
        // Nothing is left on the supply line after the previous take, so even 1 is refused.
        ErrorAssert.Fails(await service.RecordConsumptionAsync(new RecordConsumptionRequest { ProductionRunLineId = line, AssemblyConsolidationLineId = supply, Quantity = 1, UpdatedBy = "assembler" }), "ProductionRun.InsufficientCartSupply");
        // With its only line's supply fully consumed, the consolidation reads Completed.
        Assert.Equal(PickTicketConsolidationStatus.Completed, host.Fresh().AssemblyConsolidations.Single().Status);

        // releasing part of a consumption puts the stock back; with nothing produced it is all unallocated
        var stockConsumption = host.Fresh().AssemblyConsumptions.Single(c => c.SourceLocationId != null).Id;
        Assert.False((await service.DeleteConsumptionAsync(stockConsumption, 1, host.User.Id, "assembler")).IsError);
        // The quantity drops from 3 to 2, and stock goes from 10 − 3 = 7 back to 8.
        Assert.Equal((2, 8), (host.Fresh().AssemblyConsumptions.Single(c => c.Id == stockConsumption).Quantity, host.OnHand(host.Stock, host.C1)));
        // releasing the cart consumption in full deletes it and puts the supply line back on the cart
        var cartConsumption = host.Fresh().AssemblyConsumptions.Single(c => c.AssemblyConsolidationLineId != null).Id;
        // A null quantity means a full release, and no user id is needed for a cart consumption.
        Assert.False((await service.DeleteConsumptionAsync(cartConsumption, null, null, "assembler")).IsError);
        using (var db = host.Fresh())
        {
            Assert.False(db.AssemblyConsumptions.Any(c => c.Id == cartConsumption));
#pragma warning disable CS0612 // the cart the supply line is back on
            Assert.Equal(host.Cart.Id, db.AssemblyConsolidationLines.Single().CurrentCartId);
#pragma warning restore CS0612
            // Giving the supply back reopens the consolidation, which returns from Completed to
            // Draft.
            Assert.Equal(PickTicketConsolidationStatus.Draft, db.AssemblyConsolidations.Single().Status);
        }
        // A random id matches no consumption.
        ErrorAssert.Fails(await service.DeleteConsumptionAsync(Guid.NewGuid(), null, null, "assembler"), "ProductionRun.ConsumptionNotFound");
    }

    [Fact]
    public async Task J48_production_rules_and_a_lot_the_kit_requires()
    {
        using var host = new AssemblyHost();
        await host.StockAsync(host.Stock, host.C1, 10);
        await host.StockAsync(host.Stock, host.C2, 10);
        var (run, line) = await RunAsync(host);
        var service = host.Get<IProductionRunService>();

        // The destination scan is required.
        ErrorAssert.Fails(await service.RecordProductionAsync(new RecordProductionRequest { ProductionRunLineId = line, Quantity = 1, UpdatedBy = "assembler" }), "ProductionRun.DestinationRequired");
        // A scan that matches no location is refused.
        ErrorAssert.Fails(await service.RecordProductionAsync(new RecordProductionRequest { ProductionRunLineId = line, Quantity = 1, DestinationLocationScan = "NOWHERE", UpdatedBy = "assembler" }), "ProductionRun.DestinationNotFound");
        // 3 kits exceed the line's quantity of 2.
        ErrorAssert.Fails(await service.RecordProductionAsync(ToFinished(line, 3)), "ProductionRun.ProductionExceedsLineQuantity");
        // nothing consumed yet: the kit can't be built
        ErrorAssert.Fails(await service.RecordProductionAsync(ToFinished(line, 1)), "ProductionRun.InsufficientConsumption");
        Assert.False((await service.RecordConsumptionAsync(FromStock(host, line, host.C1, 2))).IsError);
        // C1 alone is not enough, because the C2 the BOM needs per kit is still missing.
        ErrorAssert.Fails(await service.RecordProductionAsync(ToFinished(line, 1)), "ProductionRun.InsufficientConsumption");
        Assert.False((await service.RecordConsumptionAsync(FromStock(host, line, host.C2, 1))).IsError);

        // the kit item now requires a lot: a production without one is refused by the inventory service
        host.Db.ItemMasters.Where(i => i.Id == host.Kit.Id).ExecuteUpdate(s => s.SetProperty(i => i.RequireLotNumber, true));
        // The run service passes the lot check through to the inventory service, which returns a
        // general validation error.
        ErrorAssert.Fails(await service.RecordProductionAsync(ToFinished(line, 1)), "General.Validation");
        var lot = new Lot { LotNumber = "K-1" };
        // Seeding stores the lot so that lot.Id can be used below.
        host.Seed(lot);
        Assert.False((await service.RecordProductionAsync(ToFinished(line, 1, lot.Id))).IsError);
        using (var db = host.Fresh())
        {
            // The lot ends up on both the kit's inventory record and the production record.
            Assert.Equal(lot.Id, db.Inventories.Single(i => i.ItemMasterId == host.Kit.Id).LotId);
            Assert.Equal(lot.Id, db.AssemblyProductions.Single().LotId);
        }
        // the bulk path asks for the lot before anything else
        ErrorAssert.Fails(await service.GenerateProductionsAsync(new GenerateProductionsRequest { ProductionRunLineId = line, Quantity = 1, KitDestinationLocationScan = "FG", UpdatedBy = "assembler" }), "ProductionRun.KitLotRequired");

        // what was produced can't be released, what was not can; the run can't be deleted with activity
        var c1Consumption = host.Fresh().AssemblyConsumptions.Single(c => c.ItemMasterId == host.C1.Id).Id;
        // 2 of C1 were consumed and one kit was built from them. Releasing 2 succeeds but leaves
        // the quantity at 2, so the part already used by production is kept.
        Assert.False((await service.DeleteConsumptionAsync(c1Consumption, 2, null, "assembler")).IsError);
        Assert.Equal(2, host.Fresh().AssemblyConsumptions.Single(c => c.Id == c1Consumption).Quantity);
        Assert.False((await service.DeleteConsumptionAsync(c1Consumption, null, null, "assembler")).IsError);
        // A full release also keeps the 2, and stock stays at 10 − 2 = 8.
        Assert.Equal((2, 8), (host.Fresh().AssemblyConsumptions.Single(c => c.Id == c1Consumption).Quantity, host.OnHand(host.Stock, host.C1)));
        // Deletion is refused at both levels while production or consumption exists.
        ErrorAssert.Fails(await service.DeleteAsync(run), "ProductionRun.HasProductionActivity");
        ErrorAssert.Fails(await service.DeleteLineAsync(line), "ProductionRun.LineHasActivity");
    }

    [Fact]
    public async Task J48_create_update_hold_and_release()
    {
        using var host = new AssemblyHost();
        var create = host.Get<IProductionRunCreateService>();
        // The request has a facility but no lines.
        ErrorAssert.Fails(await create.CreateAsync(new CreateProductionRun { FacilityId = host.Plant.Id }, "planner"), "ProductionRun.LinesRequired");
        // The request has lines but no facility.
        ErrorAssert.Fails(await create.CreateAsync(new CreateProductionRun { Lines = [new() { OrderLineId = host.KitLine.Id, Quantity = 1 }] }, "planner"), "ProductionRun.FacilityRequired");
        // A random id matches no order line.
        ErrorAssert.Fails(await create.CreateAsync(new CreateProductionRun { FacilityId = host.Plant.Id, Lines = [new() { OrderLineId = Guid.NewGuid(), Quantity = 1 }] }, "planner"), "ProductionRun.OrderLineNotFound");
        // two entries for the same line add up, and may not pass the 2 ordered
        ErrorAssert.Fails(await create.CreateAsync(new CreateProductionRun { FacilityId = host.Plant.Id, Lines = [new() { OrderLineId = host.KitLine.Id, Quantity = 2 }, new() { OrderLineId = host.KitLine.Id, Quantity = 1 }] }, "planner"), "ProductionRun.ExceedsOpenQuantity");
        // This order line is for a component, not a kit, so a run can't be built from it.
        var plainLine = new ItemOrderLine { OrderId = host.WorkOrder.Id, LineNumber = 2, Quantity = 1, ItemMasterId = host.C1.Id };
        host.Seed(plainLine);
        ErrorAssert.Fails(await create.CreateAsync(new CreateProductionRun { FacilityId = host.Plant.Id, Lines = [new() { OrderLineId = plainLine.Id, Quantity = 1 }] }, "planner"), "ProductionRun.OrderLineNotKit");

        // one kit on the run, the other as a second line; no more is open on the order line
        var (run, line) = await RunAsync(host, 1);
        // Asking for 2 when only 1 is open is refused.
        ErrorAssert.Fails(await create.AddLineAsync(run, host.KitLine.Id, 2, "planner"), "ProductionRun.ExceedsOpenQuantity");
        var second = (await create.AddLineAsync(run, host.KitLine.Id, 1, "planner")).Value;
        // The added line takes the next line number after the first.
        Assert.Equal(2, host.Fresh().ProductionRunLines.Single(l => l.Id == second).LineNumber);
        // with nothing built the recalculation after the added line leaves the run a draft
        Assert.Equal(ProductionRunStatus.Draft, host.Fresh().ProductionRuns.Single().Status);

        // header and line updates
        var update = host.Get<IProductionRunUpdateService>();
        Assert.False((await update.UpdateAsync(run, new AddOrUpdateProductionRun { Sequence = 3, Notes = "moved", CustomField1 = "A" }, "planner")).IsError);
        // The second line already holds the other 1, so raising the first line to 2 would pass the
        // 2 ordered.
        ErrorAssert.Fails(await update.UpdateLineAsync(line, new UpdateProductionRunLine { Quantity = 2 }, "planner"), "ProductionRun.LineQuantityExceedsOpen");
        // Keeping the second line at 1 is allowed, so a line's own quantity counts as open when
        // that line is updated.
        Assert.False((await update.UpdateLineAsync(second, new UpdateProductionRunLine { Quantity = 1, Notes = "n", BgColor = "#fff" }, "planner")).IsError);
        ErrorAssert.Fails(await update.UpdateLineAsync(Guid.NewGuid(), new UpdateProductionRunLine { Quantity = 1 }, "planner"), "ProductionRun.LineNotFound");
        using (var db = host.Fresh())
        {
            var updated = db.ProductionRuns.Single();
            // Sequence, notes and the custom field from the header update are saved.
            Assert.Equal((3, "moved", "A"), (updated.Sequence, updated.Notes, updated.CustomField1));
        }

        // a held run keeps its status through recalculation until it is released
        ErrorAssert.Fails(await update.ReleaseAsync(run, "planner"), "ProductionRun.CannotRelease");
        Assert.False((await update.HoldAsync(run, "planner")).IsError);
        // A run already on hold can't be held again.
        ErrorAssert.Fails(await update.HoldAsync(run, "planner"), "ProductionRun.CannotHold");
        // Publishing the event directly triggers a recalculation without any service call.
        await host.Get<IPublisher>().Publish(new ProductionRunStateChangedEvent(run, null));
        Assert.Equal(ProductionRunStatus.OnHold, host.Fresh().ProductionRuns.Single().Status);
        Assert.False((await update.ReleaseAsync(run, "planner")).IsError);
        // Release recalculates, and with nothing built the run returns to Draft.
        Assert.Equal(ProductionRunStatus.Draft, host.Fresh().ProductionRuns.Single().Status);

        // a line without activity can go, then the run
        var service = host.Get<IProductionRunService>();
        // The second line has no activity, so it can be removed.
        Assert.False((await service.DeleteLineAsync(second)).IsError);
        Assert.False((await service.DeleteAsync(run)).IsError);
        Assert.Empty(host.Fresh().ProductionRuns);
        // After deletion the run id no longer resolves.
        ErrorAssert.Fails(await service.DeleteAsync(run), "ProductionRun.NotFound");
    }

    [Fact]
    public async Task J48_work_order_runs_and_the_status_handler()
    {
        using var host = new AssemblyHost();
        var create = host.Get<IProductionRunCreateService>();
        // the work order's kit lines make one run; asking again finds it instead of a second
        var run = (await create.CreateForWorkOrderAsync(host.WorkOrder.Id, "planner")).Value!.Value;
        // A second call returns the same run instead of creating another.
        Assert.Equal(run, (await create.CreateForWorkOrderAsync(host.WorkOrder.Id, "planner")).Value);
        ErrorAssert.Fails(await create.CreateForWorkOrderAsync(Guid.NewGuid(), "planner"), "ProductionRun.WorkOrderNotFound");
        var other = new Facility { Name = "Depot" };
        host.Seed(other);
        var elsewhere = new Mgr.Dom.Entities.ProductionRun { ProductionRunNumber = "X", FacilityId = other.Id };
        host.Seed(elsewhere);
        // The run belongs to another facility, so the work order from the plant can't be attached
        // to it.
        ErrorAssert.Fails(await create.AttachWorkOrderAsync(host.WorkOrder.Id, elsewhere.Id, "planner"), "ProductionRun.FacilityMismatch");

        // activity recorded behind the service's back is picked up when the event is published;
        // an event naming no run changes nothing
        var line = host.Db.ProductionRunLines.Single();
        // The production is seeded directly, without the service, so only a recalculation will
        // notice it.
        host.Seed(new AssemblyProduction { ProductionRunLineId = line.Id, ItemMasterId = host.Kit.Id, Quantity = 1 });
        var publisher = host.Get<IPublisher>();
        await publisher.Publish(new ProductionRunStateChangedEvent(null, host.WorkOrder.Id));
        Assert.Equal((ProductionRunStatus.Draft, AssemblyStatus.NotAssembled), Status(host, run));
        // The batch names the same run twice. The recalculation is still applied, and the status
        // reflects the seeded production.
        await publisher.Publish(new ProductionRunStateChangedEvent([new(run, null), new(run, host.WorkOrder.Id)]));
        Assert.Equal((ProductionRunStatus.InProgress, AssemblyStatus.PartiallyAssembled), Status(host, run));

        // with the activity gone the run goes back to Available
        host.Db.AssemblyProductions.ExecuteDelete();
        Assert.False((await host.Get<IProductionRunService>().RecalculateStatusAsync(run)).IsError);
        // With no production left, the line is NotAssembled again and the run reads Available
        // rather than InProgress.
        Assert.Equal((ProductionRunStatus.Available, AssemblyStatus.NotAssembled), Status(host, run));
    }
}
