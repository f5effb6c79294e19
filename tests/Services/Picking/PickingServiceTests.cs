/*
 * Picking service tests start each case from one world: a picker, a device, a cart, 10 x SKU1 at
 * A-01 and a pick ticket for 3 that is already assigned to the device. SeedAsync builds the
 * container, stores that data and assigns the ticket, then returns a World record with the
 * provider, the context and every key the tests need. Tests build CompletePick requests with
 * World.Pick, and some change them before use. They then check the ticket lines, Pick rows,
 * history logs and the stock at A-01 through World.Stock. The reset test also drives
 * IPickTicketService to unpick back to the location.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.Carts;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.Kits;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.OrderProcesses;
using CYNOTIA.Mgr.Services.Picking;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;
using CYNOTIA.Mgr.Services.PickTicketLines;
using CYNOTIA.Mgr.Services.PickTickets.Core;
using CYNOTIA.Mgr.Services.PickTickets.Create;
using CYNOTIA.Mgr.Services.SalesOrders.Core;
using CYNOTIA.Mgr.Services.Tags;
using CYNOTIA.Mgr.Services.Users;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Picking;

/// <summary>
/// J41 through IPickingService on the SQLite stand-in: a device takes a pick ticket, picks a line
/// into a cart, shorts a pick; over-pick and a wrong location scanned are refused. J37 through
/// IPickTicketService: the picked ticket's picks are reset off the device, by unpicking to its
/// location. Nothing on these paths needs SQL Server.
/// </summary>
public class PickingServiceTests
{
    /// <summary>
    /// Keys are captured after saving, so tests can rebuild requests and queries after the change
    /// tracker is cleared. Picking resolves from the root provider, so every access returns the
    /// same scoped instance.
    /// </summary>
    private sealed record World(ServiceProvider Provider, ManagerContext Db, int UserId, int DeviceId, Guid FacilityId, int CartId, int PickLocationId, int OtherLocationId, int ItemId, Guid PickTicketId, Guid LineId)
    {
        public IPickingService Picking => Provider.GetRequiredService<IPickingService>();
        /// <summary>
        /// Sums the stored quantities of SKU1 at the pick location. It starts at 10, so after a
        /// pick of n it reads 10 - n.
        /// </summary>
        public int Stock() => Db.Inventories.AsNoTracking().Where(i => i.LocationId == PickLocationId && i.ItemMasterId == ItemId).Sum(i => i.Quantity);
        /// <summary>
        /// Builds a new request on each call, so a test can change LineId, DeviceId or triggers on
        /// one request without affecting others. The location defaults to the ticket line's pick
        /// location.
        /// </summary>
        public CompletePick Pick(int qty, int? locationId = null) => new()
        {
            PickTicketId = PickTicketId, LineId = LineId, ItemId = ItemId, LocationId = locationId ?? PickLocationId,
            CartId = CartId, PickQty = qty, UserId = UserId, DeviceId = DeviceId,
        };
    }

    /// <summary>
    /// A picker in facility F with zone Z, stock of 10 x SKU1 at pick location A-01 (zone Z), a picking
    /// cart, and pick ticket SO-1-PT-1 (single pick) asking 3 x SKU1 from A-01, taken by the device.
    /// </summary>
    private static async Task<World> SeedAsync()
    {
        var db = TestDb.Create();
        var services = new ServiceCollection();
        services.AddSingleton(db);
        services.AddLogging();
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddPickTicketBatchService();
        services.AddScoped<IOrderFulfillmentService, OrderFulfillmentService>();
        services.AddScoped<IAppSettingsService, AppSettingsService>();
        services.AddScoped<ILocationService, LocationService>();
        services.AddScoped<IInventoryService, InventoryService>();
        services.AddScoped<IUserService, UserService>();
        services.AddScoped<ICartService, CartService>();
        services.AddScoped<IClientService, ClientService>();
        services.AddScoped<IOrderProcessService, OrderProcessService>();
        services.AddScoped<ISalesOrderService, SalesOrderService>();
        services.AddScoped<IItemBomService, ItemBomService>();
        services.AddScoped<IResolveBomService, ResolveBomService>();
        services.AddScoped<IBundleExpansionService, BundleExpansionService>();
        services.AddScoped<IKitExpansionService, KitExpansionService>();
        services.AddScoped<ITagService, TagService>();
        services.AddScoped<IOrderLineCapacityService, OrderLineCapacityService>();
        services.AddScoped<IPickTicketLineService, PickTicketLineService>();
        services.AddScoped<IPickTicketCreateService, PickTicketCreateService>();
        services.AddScoped<IPickingService, PickingService>();

        var facility = new Facility { Name = "F" };
        var zone = new Zone { Name = "Z", Facility = facility };
        var pickLocation = new Location { Name = "A-01", DisplayName = "A-01", LocType = LocationType.Pick, Facility = facility, Zone = zone };
        var otherLocation = new Location { Name = "A-02", DisplayName = "A-02", LocType = LocationType.Pick, Facility = facility, Zone = zone };
        var item = new ItemMaster { ItemNumber = "SKU1" };
        var user = new User { UserName = "picker", Active = true };
        user.UserFacilities.Add(new UserFacility { Facility = facility });
        user.UserZones.Add(new UserZone { Zone = zone });
        var device = new Device { Name = "GUN-1" };
        var cart = new Cart { Label = "CART-1" };
        cart.CartTypes.Add(new CartType { Name = "Tote cart", Purpose = CartTypePurpose.Picking });
        var order = new SalesOrder { OrderNumber = "SO-1" };
        var orderLine = new ItemOrderLine { Order = order, ItemMaster = item, LineNumber = 1, Quantity = 3 };
        var line = new PickTicketLine { OrderLine = orderLine, ItemMaster = item, LineNumber = 1, Quantity = 3, PickLocation = pickLocation };
        var ticket = new PickTicket
        {
            PickTicketNumber = "SO-1-PT-1", TicketNumber = 1, Order = order, Facility = facility, Status = PickTicketStatus.Available,
            PickingProcess = new PickingProcess { Name = "Single", PickMethod = PickMethod.Single },
        };
        ticket.PickTicketLines.Add(line);
        // Everything is added explicitly in one call, with the 10 units of stock at A-01 that
        // every test's stock check starts from.
        db.AddRange(new AppSettings { TimeZone = "Etc/UTC" }, facility, zone, pickLocation, otherLocation, item, user, device, cart, order, orderLine, ticket,
            new Inventory { ItemMaster = item, Location = pickLocation, Quantity = 10 });
        // Every tracked required string left null is set to empty before saving, so seed entities
        // need only the strings the tests use.
        foreach (var p in db.ChangeTracker.Entries().SelectMany(e => e.Properties)
                     .Where(p => p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null))
        {
            p.CurrentValue = string.Empty;
        }
        await db.SaveChangesAsync();
        db.ChangeTracker.Clear();

        var world = new World(services.BuildServiceProvider(), db, user.Id, device.Id, facility.Id, cart.Id, pickLocation.Id, otherLocation.Id, item.Id, ticket.Id, line.Id);
        // Assigns the ticket to the device and cart in single-pick mode. After this, the ticket's
        // line carries the device id, which the first test checks and which later picks from a
        // different device run into.
        var assigned = await world.Picking.AssignPickTicketByIdAsync(user.Id, facility.Id, device.Id, null, ticket.Id, cart.Id, PickSessionMode.Single);
        // On failure, the assertion message shows the error description.
        Assert.False(assigned.IsError, assigned.IsError ? assigned.FirstError.Description : null);
        Assert.Equal("SO-1-PT-1", Assert.Single(assigned.Value.PickTickets).PickTicketNumber);
        return world;
    }

    [Fact]
    public async Task J41_a_device_takes_a_pick_ticket_and_picks_a_line_into_a_cart()
    {
        var w = await SeedAsync();
        Assert.Equal(w.DeviceId, w.Db.PickTicketLines.AsNoTracking().Single().DeviceId);

        var picked = await w.Picking.CompletePickAsync(w.Pick(3));

        Assert.False(picked.IsError);
        // Picking all 3 closes the line: picked 3 of an expected 3, with status Picked.
        Assert.Equal((3, 3, (int)PickStatus.Picked), (picked.Value.PickedQuantity, picked.Value.ExpectedQuantity, picked.Value.PickStatus));
        // Stock drops from 10 to 10 - 3 = 7.
        Assert.Equal(7, w.Stock());
        var log = w.Db.HistoryLogs.AsNoTracking().Single(h => h.Type == HistoryLogRecordType.PickComplete);
        Assert.Equal(("CART-1", "A-01", "3"), (log.CartLabel, log.Location1, log.Qty1));
    }

    [Fact]
    public async Task J41_shorting_a_pick_closes_the_line_at_what_was_picked_and_records_the_shortfall()
    {
        var w = await SeedAsync();
        // Picks 1 of 3 first, so the short leaves a shortfall of 2.
        Assert.False((await w.Picking.CompletePickAsync(w.Pick(1))).IsError);

        // A short pick of 0 more closes the line at what was already picked.
        var shorted = await w.Picking.CompleteShortPickAsync(w.Pick(0));

        Assert.False(shorted.IsError);
        var line = w.Db.PickTicketLines.AsNoTracking().Single();
        // The line's quantity becomes the 1 picked, and its shortfall of 3 - 1 = 2 is stored and
        // logged. Stock is 10 - 1 = 9.
        Assert.Equal((1, PickStatus.Picked), (line.Quantity, line.PickStatus));
        Assert.Equal(2, w.Db.PickTicketLineShortsPerformed.AsNoTracking().Single().ShortedQuantity);
        Assert.Equal("2", w.Db.HistoryLogs.AsNoTracking().Single(h => h.Type == HistoryLogRecordType.ShortPickPerformed).Qty1);
        Assert.Equal(9, w.Stock());
    }

    [Fact]
    public async Task J41_picking_the_last_line_completes_the_ticket_its_batch_and_the_order_and_projects_the_ticket()
    {
        var w = await SeedAsync();
        // A batch and a consolidation are attached after seeding, so completing the ticket also
        // has a batch to complete and a consolidation to fill.
        var batch = new PickTicketBatch { Name = "B1", Status = PickTicketBatchStatus.InProgress };
        var ticket = w.Db.PickTickets.Single();
        ticket.Batch = batch;
        ticket.PickTicketConsolidation = new FulfillableConsolidation { OrderId = ticket.OrderId, ConsolidationNumber = 1, PickTicketConsolidationNumber = "C1", Notes = "" };
        await w.Db.SaveChangesAsync();
        w.Db.ChangeTracker.Clear();
        var triggered = new List<string>();
        var pick = w.Pick(3);
        // The ticket trigger gets the ticket id. The batch trigger gets the batch id and the
        // device, which appears in the text as the device name "GUN-1".
        pick.PickTicketCompleteHostTrigger = id => triggered.Add($"ticket {id == w.PickTicketId}");
        pick.BatchCompleteHostTrigger = (id, device) => triggered.Add($"batch {id == batch.Id} {device}");

        var picked = (await w.Picking.CompletePickAsync(pick)).Value;

        Assert.Equal((true, true), (picked.PickTicketIsPickedComplete, picked.BatchIsPickedComplete));
        // The ticket trigger fires before the batch trigger, each exactly once.
        Assert.Equal(["ticket True", "batch True GUN-1"], triggered);
        Assert.Equal((PickTicketStatus.Complete, PickTicketBatchStatus.Complete), (w.Db.PickTickets.AsNoTracking().Single().Status, w.Db.PickTicketBatches.AsNoTracking().Single().Status));
        var order = w.Db.Orders.AsNoTracking().Single();
        Assert.Equal((OrderStatus.InProgress, true), (order.Status, order.PickingCompletedUtc != null));
        // The picked quantity of 3 shows up as the quantity of the consolidation line.
        Assert.Equal(3, w.Db.FulfillableConsolidationLines.AsNoTracking().Single().Quantity);
    }

    [Fact]
    public async Task J41_splitting_exception_lines_moves_a_line_named_by_ticket_item_and_location_to_a_new_pick_ticket()
    {
        var w = await SeedAsync();
        // An unknown line id is NotFound.
        Assert.Equal(ErrorType.NotFound, (await w.Picking.PickExceptionSplitLinesToNewPickTicketAsync([new() { LineId = Guid.NewGuid() }], false, w.UserId)).FirstError.Type);

        // Here the line is named by ticket, item and current location rather than by its id.
        var split = await w.Picking.PickExceptionSplitLinesToNewPickTicketAsync([new() { PickTicketId = w.PickTicketId, ItemId = w.ItemId, CurrentLocationId = w.PickLocationId }], false, w.UserId);

        Assert.False(split.IsError);
        var line = w.Db.PickTicketLines.AsNoTracking().Include(l => l.PickTicket).Single();
        // Only one line remains, so the line was moved and not copied. It sits on the next ticket
        // number, SO-1-PT-2, with all 3 units still NotPicked.
        Assert.Equal(("SO-1-PT-2", 3, PickStatus.NotPicked), (line.PickTicket.PickTicketNumber, line.Quantity, line.PickStatus));
    }

    [Fact]
    public async Task J41_splitting_a_partly_picked_exception_line_closes_it_at_what_was_picked_and_leaves_the_rest_open()
    {
        var w = await SeedAsync();
        Assert.False((await w.Picking.CompletePickAsync(w.Pick(1))).IsError);

        // With the flag set and 1 of 3 picked, the line is closed at 1 Picked and the remaining 2
        // go to a NotPicked line.
        var split = await w.Picking.PickExceptionSplitLinesToNewPickTicketAsync([new() { LineId = w.LineId }], true, w.UserId);

        Assert.False(split.IsError, split.IsError ? split.FirstError.Description : null);
        // Sorting by PickStatus puts the NotPicked line before the Picked one, which the expected
        // order depends on.
        var lines = w.Db.PickTicketLines.AsNoTracking().OrderBy(l => l.PickStatus).ToList();
        Assert.Equal([(2, PickStatus.NotPicked), (1, PickStatus.Picked)], lines.Select(l => (l.Quantity, l.PickStatus)));
        // Two PickComplete logs, each for 1 unit: one for the pick and one for the split.
        Assert.Equal(["1", "1"], w.Db.HistoryLogs.AsNoTracking().Where(h => h.Type == HistoryLogRecordType.PickComplete).Select(h => h.Qty1).ToList()); // the pick and the split
    }

    [Fact]
    public async Task J41_splitting_two_partly_picked_exception_lines_of_one_order_splits_both()
    {
        var w = await SeedAsync();
        var ticket = w.Db.PickTickets.Include(t => t.PickTicketLines).Single();
        // The second line is added after assignment, so its DeviceId is set directly to match the
        // device that took the ticket.
        var line2 = new PickTicketLine { OrderLine = new ItemOrderLine { OrderId = ticket.OrderId, ItemMasterId = w.ItemId, LineNumber = 2, Quantity = 2 }, ItemMasterId = w.ItemId, LineNumber = 2, Quantity = 2, PickLocationId = w.PickLocationId, DeviceId = w.DeviceId };
        ticket.PickTicketLines.Add(line2);
        await w.Db.SaveChangesAsync();
        w.Db.ChangeTracker.Clear();
        var pick2 = w.Pick(1);
        pick2.LineId = line2.Id;
        Assert.False((await w.Picking.CompletePickAsync(w.Pick(1))).IsError);
        Assert.False((await w.Picking.CompletePickAsync(pick2)).IsError);

        var split = await w.Picking.PickExceptionSplitLinesToNewPickTicketAsync([new() { LineId = w.LineId }, new() { LineId = line2.Id }], true, w.UserId);

        Assert.False(split.IsError, split.IsError ? split.FirstError.Description : null);
        Assert.Equal([(1, PickStatus.NotPicked), (2, PickStatus.NotPicked), (1, PickStatus.Picked), (1, PickStatus.Picked)],
            w.Db.PickTicketLines.AsNoTracking().OrderBy(l => l.PickStatus).ThenBy(l => l.Quantity).Select(l => ValueTuple.Create(l.Quantity, l.PickStatus)).ToList());
    }

    [Fact]
    public async Task J41_splitting_the_short_of_the_last_open_line_completes_the_ticket_and_projects_it()
    {
        var w = await SeedAsync();
        var ticket = w.Db.PickTickets.Include(t => t.PickTicketLines).Single();
        ticket.PickTicketLines.Single().Quantity = 2;
        var line2 = new PickTicketLine { OrderLine = new ItemOrderLine { OrderId = ticket.OrderId, ItemMasterId = w.ItemId, LineNumber = 2, Quantity = 1 }, ItemMasterId = w.ItemId, LineNumber = 2, Quantity = 1, PickLocationId = w.PickLocationId, DeviceId = w.DeviceId, PickActive = true };
        ticket.PickTicketLines.Add(line2);
        ticket.PickTicketConsolidation = new FulfillableConsolidation { OrderId = ticket.OrderId, ConsolidationNumber = 1, PickTicketConsolidationNumber = "C1", Notes = "" };
        ticket.Batch = new PickTicketBatch { Name = "B1", Status = PickTicketBatchStatus.InProgress };
        await w.Db.SaveChangesAsync();
        w.Db.ChangeTracker.Clear();
        var pick2 = w.Pick(1);
        pick2.LineId = line2.Id;
        Assert.False((await w.Picking.CompletePickAsync(w.Pick(1))).IsError);
        Assert.False((await w.Picking.CompletePickAsync(pick2)).IsError);

        var split = await w.Picking.SplitShortedQuantitiesToNewPickTicketAsync(new SplitShortedLinesToPickTicket { LineIds = [w.LineId], UserId = w.UserId, DeviceId = w.DeviceId });

        Assert.True(split.Value.PickTicketIsPickedComplete);
        var c = w.Db.FulfillableConsolidations.AsNoTracking().Include(x => x.Lines).Single();
        // The consolidation becomes Available with one line for each picked ticket line. The batch
        // completes, which is logged exactly once.
        Assert.Equal((PickTicketConsolidationStatus.Available, 2), (c.Status, c.Lines.Count));
        Assert.Single(w.Db.HistoryLogs.AsNoTracking().Where(h => h.Type == HistoryLogRecordType.BatchComplete));
    }

    [Theory]
    [InlineData("over-pick")]
    [InlineData("wrong location")]
    [InlineData("another device")]
    public async Task Picks_are_refused_over_the_line_quantity_at_another_location_or_from_another_device(string mistake)
    {
        var w = await SeedAsync();
        // Over-pick asks for 4 of 3. Wrong location picks from A-02 instead of A-01. Another
        // device sends the right pick from a device id that is not the assigned one.
        var pick = mistake switch
        {
            "over-pick" => w.Pick(4),
            "wrong location" => w.Pick(1, w.OtherLocationId),
            _ => w.Pick(1),
        };
        if (mistake == "another device")
            pick.DeviceId = w.DeviceId + 1;

        var result = await w.Picking.CompletePickAsync(pick);

        // A device mismatch is a Conflict and the other two mistakes are Validation errors. In all
        // three cases stock stays at 10 and no Pick row is stored.
        Assert.Equal(mistake == "another device" ? ErrorType.Conflict : ErrorType.Validation, result.FirstError.Type);
        Assert.Equal(10, w.Stock());
        Assert.Empty(w.Db.Picks.AsNoTracking());
    }

    [Fact]
    public async Task J37_picks_are_reset_only_off_the_device_and_unpicking_puts_the_stock_back()
    {
        var w = await SeedAsync();
        Assert.False((await w.Picking.CompletePickAsync(w.Pick(2))).IsError);
        var tickets = w.Provider.GetRequiredService<IPickTicketService>();

        // While the ticket is on the device, resetting is refused with this message. It has to be
        // removed from the device before it can be unpicked.
        var refused = await tickets.ResetPicksAsync(w.PickTicketId, "picker");
        Assert.Equal((ErrorType.Validation, "Cannot reset picks for pick ticket SO-1-PT-1 because it is active on a device."), (refused.FirstError.Type, refused.FirstError.Description));
        Assert.False((await tickets.RemoveFromDeviceAsync(w.PickTicketId)).IsError);
        // Unpicking to the pick location deletes the Picks and restores the ticket and line. The 2
        // picked units go back, so stock returns from 8 to 10.
        var unpicked = await tickets.UnpickToLocationAsync(w.PickTicketId, false, w.PickLocationId, false, "picker");

        Assert.False(unpicked.IsError, unpicked.IsError ? unpicked.FirstError.Description : null);
        Assert.Equal((PickTicketStatus.Available, PickStatus.NotPicked), (w.Db.PickTickets.AsNoTracking().Single().Status, w.Db.PickTicketLines.AsNoTracking().Single().PickStatus));
        Assert.Empty(w.Db.Picks.AsNoTracking());
        Assert.Equal(10, w.Stock());
    }

    [Fact]
    public async Task J41_splitting_shorts_reports_the_follow_up_ticket_that_could_not_be_created()
    {
        var w = await SeedAsync();
        Assert.False((await w.Picking.CompletePickAsync(w.Pick(1))).IsError);
        // Blanks every user's name straight in the database, which makes creating the follow-up
        // ticket fail.
        w.Db.Users.ExecuteUpdate(s => s.SetProperty(u => u.UserName, ""));

        // This call does not fail by throwing: the split returns General.Validation. The line
        // keeps its quantity of 3, and there is still only one ticket.
        var split = await w.Picking.SplitShortedQuantitiesToNewPickTicketAsync(new SplitShortedLinesToPickTicket { LineIds = [w.LineId], UserId = w.UserId, DeviceId = w.DeviceId });

        Assert.Equal("General.Validation", split.IsError ? split.FirstError.Code : "success");
        Assert.Equal((3, 1), (w.Db.PickTicketLines.AsNoTracking().Single().Quantity, w.Db.PickTickets.AsNoTracking().Count()));
    }
}
