/*
 * Exercises the packing-process, pack-short, shipping-package and package-template services, with
 * each test building its own TestDb context and a provider from Build. Build registers the context
 * as a singleton, so the services write through the same ManagerContext the test then queries.
 * Reads use AsNoTracking so they see stored values rather than instances held in the tracker. Seed
 * saves a graph and clears the tracker, and SeedPickedOrder gives the pack and short tests an
 * order with one consolidation line of 5. Each test checks a success path or the error code a rule
 * returns.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.PackingProcesses;
using CYNOTIA.Mgr.Services.PackingProcesses.Models;
using CYNOTIA.Mgr.Services.PackShorts;
using CYNOTIA.Mgr.Services.PackShorts.Models;
using CYNOTIA.Mgr.Services.ShippingPackages;
using CYNOTIA.Mgr.Services.ShippingPackages.Models;
using CYNOTIA.Mgr.Services.ShippingPackageTemplates;
using CYNOTIA.Mgr.Services.ShippingPackageTemplates.Models;
using CYNOTIA.Mgr.Services.Tags;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Shipping;

/// <summary>
/// J44 (packing processes, pack shorts) and J45 (shipping packages and templates) on the SQLite
/// stand-in, through the services as a caller builds them. Needs SQL Server (not run here): nothing
/// on these paths reads a SQL view, stored procedure or Dapper text.
/// </summary>
public class ShippingTests
{
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ctx);
        services.AddLogging();
        services.AddScoped<ITagService, TagService>();
        services.AddScoped<IShippingPackageUpdateService, ShippingPackageUpdateService>();
        services.AddScoped<IShippingPackageTemplateService, ShippingPackageTemplateService>();
        services.AddScoped<IShippingPackageTemplateUpdateService, ShippingPackageTemplateUpdateService>();
        services.AddScoped<IPackingProcessService, PackingProcessService>();
        services.AddScoped<IPackShortService, PackShortService>();
        return services.BuildServiceProvider();
    }

    /// <summary>Saves the rows, storing required text the rows leave null as empty, then forgets them.</summary>
    private static void Seed(ManagerContext ctx, params object[] entities)
    {
        ctx.AddRange(entities);
        foreach (var entry in ctx.ChangeTracker.Entries())
        {
            // Non-nullable string properties map to NOT NULL columns. Filling the unset ones with
            // empty text lets rows save without naming every required field.
            foreach (var p in entry.Properties.Where(p => p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null))
            {
                p.CurrentValue = string.Empty;
            }
        }
        ctx.SaveChanges();
        // Clearing the tracker makes each service load its own copies from the database instead of
        // reusing the seeded instances.
        ctx.ChangeTracker.Clear();
    }

    /// <summary>A sales order picked onto one consolidation line of 5 (one pick ticket line), and its fulfillment.</summary>
    private static (FulfillableConsolidationLine Line, OrderFulfillment Fulfillment) SeedPickedOrder(ManagerContext ctx)
    {
        var item = new ItemMaster { ItemNumber = "SKU1" };
        var order = new SalesOrder { OrderNumber = "SO-1" };
        var orderLine = new ItemOrderLine { LineNumber = 1, Quantity = 5, ItemMaster = item };
        order.OrderLines.Add(orderLine);
        var ticket = new PickTicket { Order = order, PickTicketNumber = "SO-1-PT-1", TicketNumber = 1 };
        var ticketLine = new PickTicketLine { PickTicket = ticket, OrderLine = orderLine, ItemMaster = item, LineNumber = 1, Quantity = 5 };
        var consolidation = new FulfillableConsolidation { Order = order, ConsolidationNumber = 1, PickTicketConsolidationNumber = "C1" };
        var line = new FulfillableConsolidationLine { Consolidation = consolidation, PickTicketLine = ticketLine, ItemMaster = item, LineNumber = 1, Quantity = 5 };
        var fulfillment = new OrderFulfillment { Order = order, FulfillmentNumber = 1, OrderFulfillmentNumber = "SO-1-OF-1", FulfillableConsolidation = consolidation };
        // Only four roots are passed. AddRange follows navigations, so the item, ticket and
        // consolidation are added through them.
        Seed(ctx, order, ticketLine, line, fulfillment);
        // The returned objects keep the keys assigned on add after the tracker is cleared, so
        // callers can use line.Id, line.ConsolidationId and fulfillment.Id.
        return (line, fulfillment);
    }

    [Fact]
    public async Task J45_a_template_is_created_patched_by_name_updated_and_deleted()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var templates = sp.GetRequiredService<IShippingPackageTemplateService>();
        var patcher = sp.GetRequiredService<IShippingPackageTemplateUpdateService>();
        var data = new AddOrUpdateShippingPackageTemplate { Name = "Small box", PackageCode = "SB", Length = 10, Width = 8, Height = 4, PackageWeight = 0.2m };

        // CreateAsync returns the new template's id in Value.
        var id = (await templates.CreateAsync(data)).Value;
        var patch = new PatchShippingPackageTemplate { Name = "Small carton", Length = 12, Upc = "0123" };
        // Only fields named in the list apply, and the names match regardless of case. Lowercase
        // length still sets Length to 12, while Upc is set but not listed and stays null.
        Assert.False((await patcher.PatchAsync("Small box", patch, ["Name", "length"])).IsError);

        var read = ctx.ShippingPackageTemplates.AsNoTracking().Single(t => t.Id == id);
        // Width keeps the created 8 because the patch did not name it.
        Assert.Equal(("Small carton", 12m, 8m, null), (read.Name, read.Length, read.Width, read.Upc));

        data.Name = "Pouch";
        data.ShippingPackageType = ShippingPackageType.Pouch;
        // UpdateAsync applies the whole form, here renaming the template and changing its type.
        Assert.False((await templates.UpdateAsync(id, data)).IsError);
        Assert.Equal(ShippingPackageType.Pouch, ctx.ShippingPackageTemplates.AsNoTracking().Single().ShippingPackageType);
        Assert.False((await templates.DeleteAsync(id)).IsError);
        Assert.False(ctx.ShippingPackageTemplates.Any());
    }

    [Fact]
    public async Task J45_template_rules_blank_or_duplicate_names_negative_sizes_and_unknown_templates()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var templates = sp.GetRequiredService<IShippingPackageTemplateService>();
        var patcher = sp.GetRequiredService<IShippingPackageTemplateUpdateService>();
        await templates.CreateAsync(new AddOrUpdateShippingPackageTemplate { Name = "Box", PackageCode = "B" });
        var otherId = (await templates.CreateAsync(new AddOrUpdateShippingPackageTemplate { Name = "Envelope", PackageCode = "E" })).Value;

        // A whitespace-only name is a validation error.
        Assert.Equal("General.Validation", (await templates.CreateAsync(new AddOrUpdateShippingPackageTemplate { Name = " " })).FirstError.Code);
        // Names are unique regardless of case. BOX clashes with Box on create, and box clashes on
        // the update of the other template.
        Assert.Equal("General.Conflict", (await templates.CreateAsync(new AddOrUpdateShippingPackageTemplate { Name = "BOX" })).FirstError.Code);
        Assert.Equal("General.Conflict", (await templates.UpdateAsync(otherId, new AddOrUpdateShippingPackageTemplate { Name = "box" })).FirstError.Code);
        // Keeping its own name is not a clash, so the negative height is the error reported.
        Assert.Equal("ShippingPackageTemplate.NegativeDimensions", (await templates.UpdateAsync(otherId, new AddOrUpdateShippingPackageTemplate { Name = "Envelope", Height = -1 })).FirstError.Code);
        Assert.Equal("ShippingPackageTemplate.NotFound", (await templates.DeleteAsync(Guid.NewGuid())).FirstError.Code);
        // A patch finds its template by name, and Crate names none.
        Assert.Equal("ShippingPackageTemplate.NotFound", (await patcher.PatchAsync("Crate", new PatchShippingPackageTemplate(), ["Upc"])).FirstError.Code);
        Assert.Equal("General.Conflict", (await patcher.PatchAsync("Envelope", new PatchShippingPackageTemplate { Name = "Box" }, ["Name"])).FirstError.Code);
        // A patch that names no field is a validation error.
        Assert.Equal("General.Validation", (await patcher.PatchAsync("Envelope", new PatchShippingPackageTemplate(), [])).FirstError.Code);
    }

    [Fact]
    public async Task J45_a_shipping_package_is_updated_with_tags_then_patched()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (_, fulfillment) = SeedPickedOrder(ctx);
        // The package refers to the fulfillment only by OrderFulfillmentId and starts with a tare
        // weight of 0.5.
        var package = new ShippingPackage { OrderFulfillmentId = fulfillment.Id, PackageNumber = 1, TareWeight = 0.5m };
        Seed(ctx, package);
        var service = sp.GetRequiredService<IShippingPackageUpdateService>();

        // The label is trimmed on save, and the third argument becomes UpdatedBy.
        var update = new UpdateShippingPackage { Label = "  Box A ", Length = 10, Width = 8, Height = 4, NetWeight = 4.5m, TareWeight = 0.5m, Tags = ["fragile"] };
        Assert.False((await service.UpdateAsync(package.Id, update, "tester")).IsError);
        // The patch field Weight lands in NetWeight and replaces the 4.5 set by the update.
        // TareWeight is listed but not set on the patch, and the stored tare stays 0.5.
        Assert.False((await service.PatchAsync(package.Id, new PatchShippingPackage { Weight = 3m, TrackingNumber = "1Z9" }, ["Weight", "TrackingNumber", "TareWeight"])).IsError);

        var read = ctx.ShippingPackages.AsNoTracking().Include(p => p.Tags).Single();
        Assert.Equal(("Box A", 3m, 0.5m, "1Z9", "tester"), (read.Label, read.NetWeight, read.TareWeight, read.TrackingNumber, read.UpdatedBy));
        Assert.Equal("fragile", read.Tags.Single().Value);
    }

    [Theory]
    [InlineData(-1, 0, "ShippingPackage.NegativeDimensions")]
    [InlineData(0, -1, "ShippingPackage.NegativeWeight")]
    [InlineData(0, 0, "ShippingPackage.NotFound")]
    public async Task J45_package_update_refuses_negative_values_before_looking_up_the_package(decimal length, decimal weight, string code)
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var service = sp.GetRequiredService<IShippingPackageUpdateService>();

        // The id matches no package. Zero values reach the lookup and get NotFound, while a
        // negative length or weight is refused with its own code.
        var result = await service.UpdateAsync(Guid.NewGuid(), new UpdateShippingPackage { Length = length, NetWeight = weight }, "tester");

        Assert.Equal(code, result.FirstError.Code);
    }

    [Fact]
    public async Task J44_pack_shorts_are_recorded_on_the_pick_ticket_line_short_with_reason_and_user()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (line, _) = SeedPickedOrder(ctx);
        // The reason code is of the Packing type and active, and its id is recorded on each
        // performed short.
        var reason = new ReasonCode { Code = "DMG", CodeType = ReasonCodeType.Packing, Active = true };
        Seed(ctx, reason);
        var service = sp.GetRequiredService<IPackShortService>();
        // A short names the consolidation, each line with its shorted quantity, a reason code and
        // the user.
        var data = new ApplyPackShortsData { ConsolidationId = line.ConsolidationId, ReasonCodeId = reason.Id, UpdatedBy = "packer", Shorts = [new() { ConsolidationLineId = line.Id, ShortedQuantity = 2 }] };

        Assert.False((await service.ApplyPackShortsAsync(data)).IsError);
        // Applying 1 more to the same line adds to the existing short record rather than creating
        // a second one.
        data.Shorts[0].ShortedQuantity = 1;
        Assert.False((await service.ApplyPackShortsAsync(data)).IsError);

        var shortRecord = ctx.PickTicketConsolidationLineShorts.AsNoTracking().Include(s => s.ShortsPerformed).Include(s => s.ConsolidationLines).Single();
        // The two applications sum to one short record of 3, tied to both the pick ticket line and
        // the consolidation line.
        Assert.Equal((3, line.PickTicketLineId, line.Id), (shortRecord.ShortedQuantity, shortRecord.PickTicketLineId, shortRecord.ConsolidationLines.Single().Id));
        // Each application is kept as its own performed short with its quantity and reason.
        Assert.Equal([(2, reason.Id), (1, reason.Id)], shortRecord.ShortsPerformed.OrderByDescending(p => p.ShortedQuantity).Select(p => (p.ShortedQuantity, p.ReasonCodeId)));
    }

    [Theory]
    [InlineData(3, false, null)]                  // 5 picked, 2 packed: 3 are left to short
    [InlineData(4, false, "General.Validation")]
    [InlineData(0, false, "General.Validation")]
    [InlineData(1, true, "General.NotFound")]      // a line of another consolidation
    public async Task J44_pack_shorts_refuse_more_than_is_left_to_pack_and_unknown_lines(int quantity, bool otherConsolidation, string? code)
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (line, _) = SeedPickedOrder(ctx);
        // This pack of 2 is what makes 4 fail: without it the line's 5 would cover 4.
        Seed(ctx, new Pack { FulfillableConsolidationLineId = line.Id, Quantity = 2, LpnNumber = "LPN1" });
        var service = sp.GetRequiredService<IPackShortService>();
        var data = new ApplyPackShortsData
        {
            ConsolidationId = otherConsolidation ? Guid.NewGuid() : line.ConsolidationId,
            UpdatedBy = "packer",
            Shorts = [new() { ConsolidationLineId = line.Id, ShortedQuantity = quantity }],
        };

        // No ReasonCodeId is set here, and the quantity-3 case still succeeds.
        var result = await service.ApplyPackShortsAsync(data);

        // A success maps to null, so one InlineData column covers both outcomes.
        Assert.Equal(code, result.IsError ? result.FirstError.Code : null);
    }

    [Fact]
    public async Task J44_a_packing_process_is_created_renamed_and_deleted_once_no_order_process_uses_it()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var service = sp.GetRequiredService<IPackingProcessService>();
        var id = (await service.CreateAsync(new AddOrUpdatePackingProcess { Name = "Box" }, "tester")).Value;
        // Packing-process names also clash regardless of case.
        Assert.Equal(ErrorType.Conflict, (await service.CreateAsync(new AddOrUpdatePackingProcess { Name = "BOX" }, "tester")).FirstError.Type);
        // UpdateAsync takes the id inside the form, renaming the process and setting
        // SinglePackagePerFulfillment.
        Assert.False((await service.UpdateAsync(new AddOrUpdatePackingProcess { Id = id, Name = "Box and label", SinglePackagePerFulfillment = true }, "tester")).IsError);

        // An order process that points at the packing process through PackingProcessId blocks its
        // deletion.
        var process = new FulfillableOrderProcess { Name = "FP", PickingProcess = new PickingProcess { Name = "Pick" }, PackingProcessId = id };
        Seed(ctx, process);
        var refused = await service.DeleteAsync(id);
        // The refusal is a Conflict whose description ends with the name of the order process
        // using it.
        Assert.Equal((ErrorType.Conflict, true), (refused.FirstError.Type, refused.FirstError.Description.EndsWith(": FP")));

        // The FulfillableOrderProcess is reached through the OrderProcesses set. Removing that one
        // row frees the packing process, while the PickingProcess stays.
        ctx.OrderProcesses.Remove(ctx.OrderProcesses.Single());
        ctx.SaveChanges();
        Assert.False((await service.DeleteAsync(id)).IsError);
        // Deleting the same id again finds nothing and gives NotFound.
        Assert.Equal(ErrorType.NotFound, (await service.DeleteAsync(id)).FirstError.Type);
    }
}
