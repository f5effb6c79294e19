/*
 * Seeds a sales order that is picked into one consolidation, together with a Box package template.
 * It then creates, updates, patches and refreshes fulfillments through the create and update
 * services, which share the test's context. Saved state is read back through TestDb.Second,
 * including packages, package items, tags and shipment details. The first test chains its calls in
 * order, and each step depends on what the one before left behind: create, full update, patch,
 * then a metadata refresh from the order. The error test checks that each refused request returns
 * its code, and that refusals during package mapping store no fulfillment.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.OrderFulfillments.Create;
using CYNOTIA.Mgr.Services.OrderFulfillments.Create.Models;
using CYNOTIA.Mgr.Services.OrderFulfillments.Update;
using CYNOTIA.Mgr.Services.OrderFulfillments.Update.Models;
using CYNOTIA.Mgr.Services.Shared.Models;
using CYNOTIA.Mgr.Services.Tags;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Fulfillment;

/// <summary>
/// J32 on the SQLite stand-in: a seeded sales order's fulfillable consolidation is fulfilled through
/// IOrderFulfillmentCreateService, then changed through IOrderFulfillmentUpdateService (update,
/// patch, metadata). No SQL view, stored procedure or Dapper text is on these paths.
/// </summary>
public class OrderFulfillmentCreateUpdateTests
{
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ctx);
        services.AddLogging();
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        // Tags on fulfillments and packages go through this tag service, and the read-backs check
        // the stored tag values.
        services.AddScoped<ITagService, TagService>();
        services.AddScoped<IOrderFulfillmentService, OrderFulfillmentService>();
        services.AddSalesOrderService();
        services.AddScoped<IOrderFulfillmentCreateService, OrderFulfillmentCreateService>();
        services.AddScoped<IOrderFulfillmentUpdateService, OrderFulfillmentUpdateService>();
        return services.BuildServiceProvider();
    }

    /// <summary>Sales order SO-1 (one line of 5) picked into consolidation C1 with one line; a "Box" template.</summary>
    private static async Task<(SalesOrder Order, FulfillableConsolidation Consolidation, Guid LineId)> SeedAsync(ManagerContext ctx)
    {
        // One item instance feeds the order line, the pick ticket line and the consolidation line.
        var item = new ItemMaster { ItemNumber = "SKU1" };
        // Sequence 9, the notes and cf1 on the order are the values UpdateMetadataAsync later
        // copies onto the fulfillment.
        var order = new SalesOrder
        {
            OrderNumber = "SO-1", ClientOrderNumber = "", Notes = "order notes", ExternalId = "", ExternalSystem = "",
            Barcode = "", CustomField1 = "cf1", CustomField2 = "", CustomField3 = "", CustomField4 = "", Sequence = 9,
        };
        var orderLine = new ItemOrderLine { LineNumber = 1, Quantity = 5, ItemMaster = item };
        order.OrderLines.Add(orderLine);
        var ticketLine = new PickTicketLine
        {
            LineNumber = 1, Quantity = 5, ItemMaster = item, OrderLine = orderLine,
            PickTicket = new PickTicket { PickTicketNumber = "SO-1-PT-1", Order = order },
        };
        // Sequence 3 and the notes fragile are what a new fulfillment takes over from its
        // consolidation.
        var consolidation = new FulfillableConsolidation
        {
            Order = order, ConsolidationNumber = 1, PickTicketConsolidationNumber = "C1", Notes = "fragile", Sequence = 3,
        };
        var line = new FulfillableConsolidationLine
        {
            Consolidation = consolidation, PickTicketLine = ticketLine, ItemMaster = item, LineNumber = 1, Quantity = 5,
            Notes = "", BgColor = "", FgColor = "",
        };
        // Adding the order and the line brings the rest of the graph in by navigation; the Box
        // template is later found by name, and its dimensions, such as Length 10, end up on the
        // packages.
        ctx.AddRange(order, line, new ShippingPackageTemplate { Name = "Box", PackageCode = "B", Length = 10, Width = 8, Height = 6 });
        await ctx.SaveChangesAsync();
        return (order, consolidation, line.Id);
    }

    /// <summary>
    /// A null number leaves the package number to the service; Weight 2 reads back as NetWeight,
    /// and the single item points at the given consolidation line.
    /// </summary>
    private static AddOrUpdateShippingPackage Package(Guid lineId, int quantity, string tag, int? number = null) => new()
    {
        PackageNumber = number, ShippingPackageTemplateName = "Box", Weight = 2, Status = ShippingPackageStatus.Open, IsActive = true,
        Items = [new() { FulfillableConsolidationLineId = lineId, Quantity = quantity }], Tags = [tag],
    };

    [Fact]
    public async Task J32_fulfills_a_sales_order_then_updates_patches_and_refreshes_the_fulfillment()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (order, consolidation, lineId) = await SeedAsync(ctx);
        var create = sp.GetRequiredService<IOrderFulfillmentCreateService>();
        var update = sp.GetRequiredService<IOrderFulfillmentUpdateService>();

        // Created by consolidation number; its tags, package and shipment details are saved with
        // the fulfillment.
        var id = await create.CreateAsync(new CreateOrderFulfillmentWithNames
        {
            PickTicketConsolidationNumber = "C1", Tags = ["rush"], ShippingPackages = [Package(lineId, 2, "cold")],
            ShipmentDetails = new() { ShippingCarrier = "UPS", ToAddress = new() { City = "Lyon" } },
        }, new CreateOrderFulfillmentConfig(), "tester");
        // A second fulfillment on the same consolidation is accepted and numbered SO-1-OF-2.
        var second = await create.CreateAsync(new CreateOrderFulfillmentWithIds { FulfillableConsolidationId = consolidation.Id },
            new CreateOrderFulfillmentConfig(), "tester");

        Assert.False(id.IsError);
        using (var db = TestDb.Second(ctx))
        {
            var f = db.OrderFulfillments.Include(x => x.Tags).Include(x => x.ShipmentDetails!.ToAddress)
                .Include(x => x.ShippingPackages).ThenInclude(p => p.ShippingPackageItems)
                .Include(x => x.ShippingPackages).ThenInclude(p => p.Tags).Single(x => x.Id == id.Value);
            var p = f.ShippingPackages.Single();
            // Sequence 3 and the notes come from the consolidation; right after creation the
            // status is Available even though a package exists, and InProgress appears only after
            // the metadata refresh below.
            Assert.Equal(("SO-1-OF-1", OrderFulfillmentStatus.Available, 3, "fragile", "rush", "UPS", "Lyon"),
                (f.OrderFulfillmentNumber, f.Status, f.Sequence, f.Notes, f.Tags.Single().Value, f.ShipmentDetails!.ShippingCarrier, f.ShipmentDetails.ToAddress!.City));
            // The service numbers the package 1, takes Length 10 from the Box template and
            // NetWeight 2 from Weight.
            Assert.Equal((1, 10m, 2m, 2, "cold"), (p.PackageNumber, p.Length, p.NetWeight, p.ShippingPackageItems.Single().Quantity, p.Tags.Single().Value));
            Assert.Equal("SO-1-OF-2", db.OrderFulfillments.Single(x => x.Id == second.Value).OrderFulfillmentNumber);
        }

        // update: package 1 changed in place, a new package numbered across the consolidation, address changed in place
        var updated = await update.UpdateAsync("SO-1-OF-1", new UpdateOrderFulfillmentWithNames
        {
            Notes = "gate 4", Tags = ["late"], ShippingPackages = [Package(lineId, 3, "dry", number: 1), Package(lineId, 1, "cold")],
            ShipmentDetails = new() { ShippingCarrier = "DHL", ToAddress = new() { City = "Nice" } },
        }, new UpdateOrderFulfillmentConfig(), "editor");
        // Package 1 now holds 3 units tagged dry, and the new unnumbered package is numbered 2,
        // after the existing 1.
        Assert.False(updated.IsError);

        // patch: only the fields named are applied, a named null clears
        var patched = await update.PatchAsync("SO-1-OF-1", new PatchFulfillment { Sequence = 7, CustomField2 = "x", Tags = ["patched"] },
            ["Sequence", "Notes", "Tags"]);
        // CustomField2 is set but not named, so it stays null; Notes is named but left null, so
        // the gate 4 from the update is cleared.
        Assert.False(patched.IsError);
        using (var db = TestDb.Second(ctx))
        {
            var f = db.OrderFulfillments.Include(x => x.Tags).Include(x => x.ShipmentDetails!.ToAddress)
                .Include(x => x.ShippingPackages).ThenInclude(p => p.ShippingPackageItems)
                .Include(x => x.ShippingPackages).ThenInclude(p => p.Tags).Single(x => x.Id == id.Value);
            // One stored address shows the update changed the existing address in place rather
            // than adding a second; UpdatedBy still names the update's user, since the patch call
            // takes none.
            Assert.Equal((7, null, null, "patched", "DHL", "Nice", 1, "editor"),
                (f.Sequence, f.Notes, f.CustomField2, f.Tags.Single().Value, f.ShipmentDetails!.ShippingCarrier, f.ShipmentDetails.ToAddress!.City,
                 db.ShippingAddresses.Count(), f.UpdatedBy));
            Assert.Equal([(1, 3, "dry"), (2, 1, "cold")], f.ShippingPackages.OrderBy(p => p.PackageNumber)
                .Select(p => (p.PackageNumber, p.ShippingPackageItems.Single().Quantity, p.Tags.Single().Value)));
        }

        // metadata: the order's values overwrite the fulfillment's; the state-changed event reaches
        // OrderFulfillmentStatusRecalculationHandler through the generated mediator (packages -> InProgress)
        var refreshed = await update.UpdateMetadataAsync(
            new UpdateOrderFulfillmentMetadata { OrderFulfillmentId = id.Value, OrderId = order.Id, Now = DateTime.UtcNow }, "sync");
        // The refresh takes its values from the order identified by OrderId.
        Assert.False(refreshed.IsError);
        using (var db = TestDb.Second(ctx))
        {
            var f = db.OrderFulfillments.Single(x => x.Id == id.Value);
            // The order's 9, notes and cf1 replace the patched sequence 7 and the cleared notes.
            Assert.Equal((9, "order notes", "cf1", OrderFulfillmentStatus.InProgress), (f.Sequence, f.Notes, f.CustomField1, f.Status));
        }
    }

    [Fact]
    public async Task J32_a_fulfillment_created_on_hold_is_stored_on_hold()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (_, consolidation, _) = await SeedAsync(ctx);

        var id = await sp.GetRequiredService<IOrderFulfillmentCreateService>().CreateAsync(
            new CreateOrderFulfillmentWithIds { FulfillableConsolidationId = consolidation.Id }, new CreateOrderFulfillmentConfig { OnHold = true }, "tester");

        // OnHold in the create config decides the stored status, so it is OnHold instead of
        // Available.
        Assert.Equal(OrderFulfillmentStatus.OnHold, TestDb.Second(ctx).OrderFulfillments.Single(f => f.Id == id.Value).Status);
    }

    [Fact]
    public async Task J32_create_and_update_errors()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (order, consolidation, lineId) = await SeedAsync(ctx);
        var create = sp.GetRequiredService<IOrderFulfillmentCreateService>();
        var update = sp.GetRequiredService<IOrderFulfillmentUpdateService>();
        var config = new CreateOrderFulfillmentConfig();
        // Dispatches on the runtime type to the ids or the names overload and returns only the
        // first error code; because it reads FirstError, it is only meant for calls that fail.
        async Task<string> Create(CreateOrderFulfillmentBase data, string by = "tester") => (data is CreateOrderFulfillmentWithIds ids
            ? await create.CreateAsync(ids, config, by)
            : await create.CreateAsync((CreateOrderFulfillmentWithNames)data, config, by)).FirstError.Code;

        // A blank user name is refused even though the consolidation number is valid.
        Assert.Equal("General.Validation", await Create(new CreateOrderFulfillmentWithNames { PickTicketConsolidationNumber = "C1" }, " "));
        // A request with no consolidation id is a validation error, while an id that matches
        // nothing, two lines down, is not found.
        Assert.Equal("General.Validation", await Create(new CreateOrderFulfillmentWithIds()));
        Assert.Equal("General.NotFound", await Create(new CreateOrderFulfillmentWithNames { PickTicketConsolidationNumber = "C9" }));
        Assert.Equal("General.NotFound", await Create(new CreateOrderFulfillmentWithIds { FulfillableConsolidationId = Guid.NewGuid() }));
        // package mapping errors return before anything is saved: a line of another consolidation, an unknown template
        Assert.Equal("General.Validation", await Create(new CreateOrderFulfillmentWithIds
            { FulfillableConsolidationId = consolidation.Id, ShippingPackages = [Package(Guid.NewGuid(), 1, "t")] }));
        // The line exists but the template name matches no template, which is refused as not
        // found.
        var unknownTemplate = Package(lineId, 1, "t");
        unknownTemplate.ShippingPackageTemplateName = "Crate";
        Assert.Equal("General.NotFound", await Create(new CreateOrderFulfillmentWithIds
            { FulfillableConsolidationId = consolidation.Id, ShippingPackages = [unknownTemplate] }));
        // None of the refused calls above stored a fulfillment.
        Assert.Empty(TestDb.Second(ctx).OrderFulfillments);

        // A completed consolidation cannot be fulfilled; its status is then restored so the create
        // below succeeds and yields an id for the update checks.
        consolidation.Status = PickTicketConsolidationStatus.Completed;
        await ctx.SaveChangesAsync();
        Assert.Equal("General.Conflict", await Create(new CreateOrderFulfillmentWithIds { FulfillableConsolidationId = consolidation.Id }));
        consolidation.Status = PickTicketConsolidationStatus.Available;
        await ctx.SaveChangesAsync();
        var id = (await create.CreateAsync(new CreateOrderFulfillmentWithIds { FulfillableConsolidationId = consolidation.Id }, config, "tester")).Value;

        var updateConfig = new UpdateOrderFulfillmentConfig();
        // A blank fulfillment number is a validation error, while an unknown one is not found.
        Assert.Equal("General.Validation", (await update.UpdateAsync(" ", new UpdateOrderFulfillmentWithNames(), updateConfig, "editor")).FirstError.Code);
        Assert.Equal("General.NotFound", (await update.UpdateAsync("SO-1-OF-9", new UpdateOrderFulfillmentWithNames(), updateConfig, "editor")).FirstError.Code);
        Assert.Equal("General.NotFound", (await update.UpdateAsync(Guid.NewGuid(), new UpdateOrderFulfillmentWithIds(), updateConfig, "editor")).FirstError.Code);
        // The id exists, but the empty user name is refused as a validation error.
        Assert.Equal("General.Validation", (await update.UpdateAsync(id, new UpdateOrderFulfillmentWithIds(), updateConfig, "")).FirstError.Code);
        // A patch with an empty field list is refused before any lookup, whereas a named field on
        // an unknown number is not found.
        Assert.Equal("General.Validation", (await update.PatchAsync("SO-1-OF-1", new PatchFulfillment(), [])).FirstError.Code);
        Assert.Equal("General.NotFound", (await update.PatchAsync("SO-1-OF-9", new PatchFulfillment(), ["Notes"])).FirstError.Code);
        // A metadata refresh needs both the fulfillment and the order to exist; each is tried in
        // turn with a random id.
        Assert.Equal("General.NotFound", (await update.UpdateMetadataAsync(
            new UpdateOrderFulfillmentMetadata { OrderFulfillmentId = id, OrderId = Guid.NewGuid(), Now = DateTime.UtcNow }, "sync")).FirstError.Code);
        Assert.Equal("General.NotFound", (await update.UpdateMetadataAsync(
            new UpdateOrderFulfillmentMetadata { OrderFulfillmentId = Guid.NewGuid(), OrderId = order.Id, Now = DateTime.UtcNow }, "sync")).FirstError.Code);
    }
}
