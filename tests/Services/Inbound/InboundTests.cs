/*
 * Tests purchase order creation, update, status changes and receiving through services resolved
 * from a small dependency injection container. Each test creates its own SQLite database with
 * TestDb.Create and seeds one facility, zone, location and item. It builds the provider on that
 * context, calls the services and checks their ErrorOr results. Where saved state matters, it
 * reads the data back through the context that TestDb.Second returns. The receive tests pass host
 * trigger callbacks that record which receive, putaway and completion triggers fire, and in what
 * order.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.PurchaseOrders;
using CYNOTIA.Mgr.Services.PurchaseOrders.Models;
using CYNOTIA.Mgr.Services.PurchaseOrders.Receive;
using CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;
using CYNOTIA.Mgr.Services.PurchaseOrders.Update;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Inbound;

#pragma warning disable CS0618 // the PO entities are marked obsolete but are the receiving model in use
// J26 on SQLite in memory (TestDb). Services are built from a ServiceCollection as a caller builds them.
// Needs SQL Server, not run here: the PO header views (PoHeadersViewNew, LegacyPoHeaderView).
// J27 (IReceivingService) and J28 (IReplenishmentService) are not built yet: their services need
// IAppSettingsService, IUserService, IInventoryService and ILocationService from areas still landing.
public class InboundTests
{
    /// <summary>
    /// The given context is registered as a singleton, so every scoped service resolved here and
    /// the test itself work on the same ManagerContext instance and change tracker.
    /// </summary>
    private static ServiceProvider Build(ManagerContext db) => new ServiceCollection()
        .AddSingleton(db)
        .AddScoped<IPoService, PoService>()
        .AddScoped<IPoUpdateService, PoUpdateService>()
        .AddScoped<IPoReceiveService, PoReceiveService>()
        .BuildServiceProvider();

    /// <summary>
    /// The zone and facility reach the database through the location's navigation properties, so
    /// one AddRange and one SaveChanges insert all four rows. After the save, the returned item and
    /// location carry their generated Ids. The location name "A-01" is the default destination used
    /// by Received.
    /// </summary>
    private static (ItemMaster Item, Location Loc) Seed(ManagerContext db)
    {
        var facility = new Facility { Name = "F1" };
        var zone = new Zone { Name = "Z1", Facility = facility };
        var loc = new Location { Name = "A-01", DisplayName = "A-01", Zone = zone, Facility = facility, LocType = LocationType.Reserve, MultipleItems = true };
        var item = new ItemMaster { ItemNumber = "SKU1", IsActive = true };
        db.AddRange(loc, item);
        db.SaveChanges();
        return (item, loc);
    }

    /// <summary>
    /// Builds a receipt with exactly one line. The destination location defaults to "A-01", which
    /// Seed creates, and the cart defaults to null. Passing a cart label while keeping the default
    /// location therefore gives the receipt both destinations.
    /// </summary>
    private static AddReceivedPo Received(string po, string item, int expected, int? received, string? location = "A-01", string? cart = null) => new()
    {
        PoNumber = po,
        Destination = new() { LocationName = location, CartLabel = cart },
        PoLines = [new() { LineNumber = 1, ItemNumber = item, ExpectedQuantity = expected, ReceivedQuantity = received }],
    };

    // J26 ----------------------------------------------------------------------------------------

    [Fact]
    public async Task J26_create_then_update_a_po()
    {
        using var db = TestDb.Create();
        var (item, _) = Seed(db);
        using var sp = Build(db);

        var id = await sp.GetRequiredService<IPoService>().CreateAsync(new AddOrUpdatePo
        {
            PoNumber = "PO-1", BolNumber = "B", VendorName = "V",
            PoLines = [new() { LineNumber = 1, ItemId = item.Id, ExpectedQuantity = 5 }],
        });
        Assert.False(id.IsError);

        // The PO is created as "PO-1" but updated by "po-1", so this passes only if the update
        // lookup matches the number regardless of case.
        var updated = await sp.GetRequiredService<IPoUpdateService>().UpdateAsync("po-1", new AddOrUpdatePo
        {
            PoNumber = "PO-1", BolNumber = "B2", VendorName = "V",
            PoLines = [new() { LineNumber = 2, ItemId = item.Id, ExpectedQuantity = 9 }],
        });
        Assert.False(updated.IsError);

        using var check = TestDb.Second(db);
        var po = check.PoHeaders.Include(p => p.PoDetails).Single(p => p.Id == id.Value);
        Assert.Equal("B2", po.BolNumber);
        Assert.Equal(9, Assert.Single(po.PoDetails).ExpectedQuantity);
    }

    [Fact]
    public async Task J26_po_rules()
    {
        using var db = TestDb.Create();
        var (item, _) = Seed(db);
        using var sp = Build(db);
        var pos = sp.GetRequiredService<IPoService>();
        // Every call builds "PO-1" with one line per given line number, all for the same item and
        // quantity 1. Po(item.Id, 1, 1) therefore yields two lines numbered 1.
        AddOrUpdatePo Po(int itemId, params int[] lines) => new()
        {
            PoNumber = "PO-1", BolNumber = "", VendorName = "",
            PoLines = lines.Select(n => new AddOrUpdatePoLine { LineNumber = n, ItemId = itemId, ExpectedQuantity = 1 }).ToList(),
        };

        // Item 999 was never seeded. Nothing is saved until the valid create two lines below, so
        // the duplicate-number Conflict can only come after it.
        Assert.Equal(ErrorType.NotFound, (await pos.CreateAsync(Po(999, 1))).FirstError.Type);      // unknown item
        Assert.Equal(ErrorType.Validation, (await pos.CreateAsync(Po(item.Id, 1, 1))).FirstError.Type); // duplicate lines
        var id = (await pos.CreateAsync(Po(item.Id, 1))).Value;
        Assert.Equal(ErrorType.Conflict, (await pos.CreateAsync(Po(item.Id, 1))).FirstError.Type);     // same number

        // Close raises the completion trigger; a closed PO is kept by DeletePos unless allowNonClosed.
        var completed = new List<string>();
        // The callback receives each completed PO, and the list records its number, so the
        // assertion proves exactly one completion fired, for PO-1.
        Assert.False((await pos.ClosePosAsync([id], "u", c => completed.Add(c.PoNumber))).IsError);
        Assert.Equal(["PO-1"], completed);
        Assert.Equal(PoHeaderStatus.Complete, db.PoHeaders.Single().Status);
        Assert.False((await pos.ReopenPosAsync([id], "u")).IsError);
        Assert.Equal(PoHeaderStatus.Available, db.PoHeaders.Single().Status);
        // After the reopen the PO is Available again. With allowNonClosed false, it is kept and
        // counted in the returned message rather than deleted.
        Assert.Contains("1 not closed", (await pos.DeletePosAsync([id], false)).Value);
        // Id 77 does not exist, so the whole call reports NotFound even though the first id is
        // valid.
        Assert.Equal(ErrorType.NotFound, (await pos.UpdateBolNumberAsync([id, 77], "X")).FirstError.Type);
    }

    [Fact]
    public async Task J26_receive_a_po_into_a_location_posts_inventory()
    {
        using var db = TestDb.Create();
        var (item, loc) = Seed(db);
        using var sp = Build(db);
        var triggers = new List<object>();
        // All three trigger delegates append to one list, so the Assert.Collection below checks
        // both the kinds of trigger and their order.
        var hostTriggers = new PoReceiveHostTriggers { Receive = triggers.Add, Putaway = triggers.Add, Complete = triggers.Add };

        // Expected 5, received 4, with default options. The assertions show a short receipt is
        // accepted and still ends in Complete status.
        var result = await sp.GetRequiredService<IPoReceiveService>().ReceiveAsync(Received("PO-R", "SKU1", 5, 4), new(), "nobody", hostTriggers);

        Assert.False(result.IsError, result.IsError ? result.FirstError.Description : null);
        Assert.True(result.Value.ReceivedToStorage);
        Assert.Equal(PoHeaderStatus.Complete, result.Value.Status);
        Assert.NotNull(Assert.Single(result.Value.PoLines).PutawayId);
        using var check = TestDb.Second(db);
        // Stock posted to the seeded location equals the received quantity, 4, not the expected 5.
        Assert.Equal(4, check.Inventories.Single(i => i.ItemMasterId == item.Id && i.LocationId == loc.Id).Quantity);
        Assert.Collection(triggers, t => Assert.IsType<PurchaseOrderReceive>(t), t => Assert.IsType<PurchaseOrderPutaway>(t), t => Assert.IsType<PurchaseOrderComplete>(t));
    }

    [Fact]
    public async Task J26_receive_rules()
    {
        using var db = TestDb.Create();
        Seed(db);
        using var sp = Build(db);
        var svc = sp.GetRequiredService<IPoReceiveService>();
        // Wraps ReceiveAsync with over-receiving off unless requested, user "u", and an empty set
        // of host triggers.
        Task<ErrorOr<AddReceivedPoResult>> Receive(AddReceivedPo po, bool over = false) => svc.ReceiveAsync(po, new() { AllowOverReceiving = over }, "u", new());

        // Received 3 against expected 2 is refused while AllowOverReceiving is false.
        Assert.Equal("PoReceive.OverReceivingNotAllowed", (await Receive(Received("P1", "SKU1", 2, 3))).FirstError.Code);
        Assert.Equal("PoReceive.ItemsNotFound", (await Receive(Received("P1", "NOPE", 2, 2))).FirstError.Code);
        Assert.Equal("PoReceive.LocationNotFound", (await Receive(Received("P1", "SKU1", 2, 2, "B-99"))).FirstError.Code);
        // Location "A-01" and cart "C1" together give DestinationRequired.
        Assert.Equal("PoReceive.DestinationRequired", (await Receive(Received("P1", "SKU1", 2, 2, "A-01", "C1"))).FirstError.Code);
        // With over-receiving allowed, the same receipt of 3 against 2 succeeds. It saves PO P1
        // and posts 3 units to A-01.
        Assert.False((await Receive(Received("P1", "SKU1", 2, 3), over: true)).IsError);
        // P1 now exists from the previous call, so even a valid receipt under that number is
        // refused.
        Assert.Equal("PoReceive.PoNumberAlreadyExists", (await Receive(Received("P1", "SKU1", 2, 2))).FirstError.Code);

        // To a cart: the cart is provisioned, the receipt waits for putaway and no stock is posted.
        var cart = await Receive(Received("P2", "SKU1", 2, 2, null, "CART-1"));
        // With a cart and no location, the receipt is not put into storage and its line gets no
        // putaway.
        Assert.False(cart.Value.ReceivedToStorage);
        Assert.Null(cart.Value.PoLines[0].PutawayId);
        Assert.Single(db.Carts);
        // The total is still the 3 units from the over-receipt of P1. The cart receipt added none.
        Assert.Equal(3, db.Inventories.Sum(i => i.Quantity));
    }
}
