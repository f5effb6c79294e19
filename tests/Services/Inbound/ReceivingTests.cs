/*
 * Tests IReceivingService through a Host fixture that seeds the data each test needs. Host creates
 * a facility with two zones, one location in each, an item, a receiving cart, a user group, a user
 * and a five-unit purchase order, and builds the services over the same context. Tests receive
 * against the order line with Host.Receive and read stock through a separate context in OnHand.
 * They check order status, putaways and the trigger objects collected through the callbacks.
 * Errors are compared by their ErrorType.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.PurchaseOrders;
using CYNOTIA.Mgr.Services.PurchaseOrders.Models;
using CYNOTIA.Mgr.Services.Receiving;
using CYNOTIA.Mgr.Services.Receiving.Enums;
using CYNOTIA.Mgr.Services.Receiving.Models;
using CYNOTIA.Mgr.Services.UserGroups;
using CYNOTIA.Mgr.Services.UserGroups.Models;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.Users.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Inbound;

#pragma warning disable CS0618 // the PO entities are marked obsolete but are the receiving model in use
// J27 receiving and putaway (IReceivingService) on SQLite in memory (TestDb), built from a
// ServiceCollection as a caller builds it. All of it is EF LINQ; nothing here needs SQL Server.
// The settings row keeps PerformOrderOperationsFrom at WmsFusion, so the legacy host triggers fire.
public class ReceivingTests
{
    /// <summary>
    /// Each test builds and disposes its own Host, so no database or provider is shared between
    /// tests.
    /// </summary>
    private sealed class Host : IDisposable
    {
        /// <summary>
        /// The context is created as the Host is constructed, before the constructor body runs, so
        /// the seeding there can use it.
        /// </summary>
        public ManagerContext Db { get; } = TestDb.Create();
        public ServiceProvider Sp { get; }
        public Location Loc { get; }
        public Location Other { get; }
        public ItemMaster Item { get; }
        public Cart Cart { get; }
        public int UserId { get; }
        public int PoId { get; }

        /// <summary>
        /// The order matters: entities are saved before the provider is built, and the group, user
        /// and order are then created through the services. The user needs the group's id and a
        /// zone id; the order line needs the item's id.
        /// </summary>
        public Host(bool restrictPutawaysToZone = false)
        {
            // Settings are the only row passed through Fill, which blanks its required strings
            // before insert.
            Db.AppSettings.Add(Fill(new AppSettings { TrackInventory = true }));
            var facility = new Facility { Name = "F1", TimeZoneId = "Etc/UTC" };
            var zone = new Zone { Name = "Z1", Facility = facility };
            var zone2 = new Zone { Name = "Z2", Facility = facility };
            // A-01 is in Z1 and allows several items; B-01 is in Z2. Only Z1 is assigned to the
            // user below.
            Loc = new Location { Name = "A-01", DisplayName = "A-01", Zone = zone, Facility = facility, LocType = LocationType.Reserve, MultipleItems = true, PutawaySequence = 1 };
            Other = new Location { Name = "B-01", DisplayName = "B-01", Zone = zone2, Facility = facility, LocType = LocationType.Reserve, PutawaySequence = 2 };
            // The item's preferred putaway location is B-01, which the suggestion test expects
            // first.
            Item = new ItemMaster { ItemNumber = "SKU1", IsActive = true, PreferredPutawayLocation = Other };
            var cartType = new CartType { Name = "RC", Description = "", Purpose = CartTypePurpose.Receiving };
            // The cart's type has the receiving purpose, which the cart-receiving tests rely on.
            Cart = new Cart { Label = "CART-1", StagingLocation = "", CartTypes = [cartType] };
            Db.AddRange(Loc, Other, Item, Cart);
            Db.SaveChanges();

            // The context is a singleton, so the services see the seeded rows and the tests see
            // the services' writes.
            Sp = new ServiceCollection()
                .AddLogging()
                .AddSingleton(Db)
                .AddScoped<IAppSettingsService, AppSettingsService>()
                .AddScoped<ILocationService, LocationService>()
                .AddScoped<IInventoryService, InventoryService>()
                .AddScoped<IUserService, UserService>()
                .AddScoped<IUserGroupService, UserGroupService>()
                .AddScoped<IPoService, PoService>()
                .AddScoped<IReceivingService, ReceivingService>()
                .BuildServiceProvider();

            var group = new AddOrUpdateUserGroup { Name = "Receivers" };
            // Normal and blind receiving both send stock to storage and approve order receipts
            // automatically.
            group.ReceivingSettings.ReceiveToStorage = true;
            group.ReceivingSettings.AutoApprovePurchaseOrderReceipts = true;
            group.ReceivingBlindSettings.ReceiveToStorage = true;
            group.ReceivingBlindSettings.AutoApprovePurchaseOrderReceipts = true;
            // Only the rules test turns this on, limiting the user's putaways to their zones.
            group.ReceivingPutawaySettings.RestrictPutawaysByZone = restrictPutawaysToZone;
            // Constructors cannot await, so the async service calls are blocked on here.
            var groupId = Get<IUserGroupService>().CreateUserGroupAsync(group).GetAwaiter().GetResult().Value;
            // The user is limited to zone Z1, so B-01 in Z2 is outside their zones.
            UserId = Get<IUserService>().CreateAsync(new AddOrUpdateUser { UserName = "rec", Passkey = "r1", Active = true, UserGroupId = groupId, UserZoneIds = [zone.Id] })
                .GetAwaiter().GetResult().Value;
            // The order has one line expecting 5 of SKU1.
            PoId = Get<IPoService>().CreateAsync(new AddOrUpdatePo
            {
                PoNumber = "PO-1", BolNumber = "B", VendorName = "V",
                PoLines = [new() { LineNumber = 1, ItemId = Item.Id, ExpectedQuantity = 5 }],
            }).GetAwaiter().GetResult().Value;
        }

        /// <summary>
        /// Uses EF property metadata to set every non-nullable string still null to an empty
        /// string, so the insert does not fail on those columns.
        /// </summary>
        private T Fill<T>(T entity) where T : class
        {
            foreach (var p in Db.Entry(entity).Properties.Where(p => p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null))
                p.CurrentValue = string.Empty;
            return entity;
        }

        public T Get<T>() where T : notnull => Sp.GetRequiredService<T>();
        public IReceivingService Svc => Get<IReceivingService>();
        /// <summary>
        /// Queries without tracking each time; Single relies on the order having exactly one line.
        /// </summary>
        public int LineId => Db.PoDetails.AsNoTracking().Single(d => d.PoHeaderId == PoId).Id;

        /// <summary>
        /// Commits one receipt for the order line with a new RowId. When a list is given, its Add
        /// becomes three of the callbacks, so the triggers they report are collected in order.
        /// Without a list those callbacks are null.
        /// </summary>
        public Task<ErrorOr<ReceivingCommitResponse>> Receive(int qty, int? locationId, int? cartId, List<object>? triggers = null) =>
            Svc.CommitReceiptsAsync(UserId, 0, new ReceivingCommitReceiptsRequest
            {
                Receipts = [new() { RowId = Guid.NewGuid(), PoLineId = LineId, ItemNumber = "SKU1", ReceivedQty = qty, LocationId = locationId, CartId = cartId }]
            }, triggers == null ? null : triggers.Add, null, triggers == null ? null : triggers.Add, null, triggers == null ? null : triggers.Add, null);

        /// <summary>
        /// Opens a separate context so the sum comes from stored rows, adding up every inventory
        /// row for the item at that location.
        /// </summary>
        public int OnHand(int locationId)
        {
            using var check = TestDb.Second(Db);
            return check.Inventories.Where(i => i.ItemMasterId == Item.Id && i.LocationId == locationId).Sum(i => i.Quantity);
        }

        /// <summary>
        /// The provider is disposed before the context it holds.
        /// </summary>
        public void Dispose()
        {
            Sp.Dispose();
            Db.Dispose();
        }
    }

    [Fact]
    public async Task J27_receive_a_po_line_into_a_location_posts_inventory_and_completes_the_po()
    {
        using var h = new Host();
        // Before receiving, the order is the user's only open order.
        Assert.Equal("PO-1", Assert.Single((await h.Svc.GetOpenPosAsync(h.UserId)).Value).PoNumber);
        var line = Assert.Single((await h.Svc.GetPoLinesAsync(h.UserId, new() { PoIds = [h.PoId] })).Value.PoLines);
        Assert.Equal((5, 0), (line.ExpectedQty, line.ReceivedQty));

        var triggers = new List<object>();
        // Receives all 5 straight into A-01, so the stock is posted without a cart.
        var result = await h.Receive(5, h.Loc.Id, null, triggers);

        Assert.False(result.IsError, result.IsError ? result.FirstError.Description : null);
        Assert.Equal(5, Assert.Single(result.Value.CommittedReceipts).Quantity);
        Assert.Equal(5, h.OnHand(h.Loc.Id));
        using var check = TestDb.Second(h.Db);
        Assert.Equal(PoHeaderStatus.Complete, check.PoHeaders.Single().Status);
        // A direct receipt reports receive, then putaway, then complete, because the full expected
        // quantity arrived.
        Assert.Collection(triggers, t => Assert.IsType<PoReceive>(t), t => Assert.IsType<PoPutaway>(t), t => Assert.IsType<PoComplete>(t));
        // A completed order is no longer listed as open.
        Assert.Empty((await h.Svc.GetOpenPosAsync(h.UserId)).Value);
    }

    [Fact]
    public async Task J27_receive_to_a_cart_then_put_away_at_a_suggested_location()
    {
        using var h = new Host();
        Assert.Equal("CART-1", Assert.Single((await h.Svc.GetAllAvailableCartsAsync(h.UserId)).Value).Name);
        // Receiving to the cart posts no stock at a location yet.
        Assert.False((await h.Receive(3, null, h.Cart.Id)).IsError);
        Assert.Equal(0, h.OnHand(h.Loc.Id));

        // The lower-case cart label still finds CART-1's open putaway.
        var open = Assert.Single((await h.Svc.GetPutawaysAsync(h.UserId, 0, "cart-1")).Value);
        Assert.Equal((h.Item.Id, 3, "PO-1"), (open.ItemId, open.ReceivedQty, Assert.Single(open.PoNumbers).PoNumber));

        // The item's preferred putaway location is suggested; B-01 is empty, so it is also found
        // by zone.
        var suggested = Assert.Single((await h.Svc.GetAllSuggestedPutawayLocationsAsync(h.UserId, h.Item.Id)).Value);
        Assert.Equal(("B-01", "PreferredPutaway"), (suggested.LocationName, suggested.LocType));
        // Searching by zone Z2 for empty locations returns B-01, which holds no stock yet.
        var empty = (await h.Svc.GetEmptyPutawayLocationsAsync(h.UserId, new() { ItemId = h.Item.Id, SelectionType = PutawayEmptyLocSelectionType.zone, ZoneId = h.Other.ZoneId })).Value;
        Assert.Equal(["B-01"], empty.Select(e => e.LocationName));

        // Puts the 3 away from the cart at B-01, using the lot number the open putaway reported.
        var done = await h.Svc.CommitPutawayAsync(h.UserId, 0,
            [new PutawayCommit { PoIds = [h.PoId], ItemId = h.Item.Id, LocationId = h.Other.Id, CartId = h.Cart.Id, LotNumber = open.LotNumber, Qty = 3 }], null, null);

        Assert.False(done.IsError, done.IsError ? done.FirstError.Description : null);
        Assert.True(done.Value.AllPutawaysComplete);
        Assert.Equal(3, h.OnHand(h.Other.Id));
        Assert.Empty((await h.Svc.GetAllOpenPutawaysAsync()).Value);
        // Now the item is held at B-01, which is suggested as an existing location.
        Assert.Equal("Existing", Assert.Single((await h.Svc.GetAllSuggestedPutawayLocationsAsync(h.UserId, h.Item.Id)).Value).LocType);
    }

    [Fact]
    public async Task J27_putaway_commits_refused_at_a_later_commit_keep_none_of_the_earlier_ones()
    {
        using var h = new Host();
        Assert.False((await h.Receive(3, null, h.Cart.Id)).IsError);
        var lot = Assert.Single((await h.Svc.GetPutawaysAsync(h.UserId, 0, "cart-1")).Value).LotNumber;
        var triggers = new List<PoPutaway>();

        // The first commit is valid; the second names location 999, which does not exist.
        var done = await h.Svc.CommitPutawayAsync(h.UserId, 0,
        [
            new PutawayCommit { PoIds = [h.PoId], ItemId = h.Item.Id, LocationId = h.Other.Id, CartId = h.Cart.Id, LotNumber = lot, Qty = 3 },
            new PutawayCommit { PoIds = [h.PoId], ItemId = h.Item.Id, LocationId = 999, CartId = h.Cart.Id, LotNumber = lot, Qty = 1 },
        ], triggers.Add, null);

        // The whole batch fails, and the earlier valid commit is not kept: no stock, no trigger
        // and no putaway row, and the receipt is still on the cart.
        Assert.Equal(ErrorType.NotFound, done.FirstError.Type);
        Assert.Equal(0, h.OnHand(h.Other.Id));
        Assert.Empty(triggers);
        using var check = TestDb.Second(h.Db);
        Assert.Empty(check.Putaways);
        Assert.Equal(h.Cart.Id, check.PoDetailReceipts.Single().ReceivedCartId);
    }

    [Fact]
    public async Task J27_blind_receipt_creates_the_po_and_stores_the_stock()
    {
        using var h = new Host();
        // The lower-case scans match SKU1 and A-01.
        var item = (await h.Svc.ItemVerifyAsync(h.UserId, "sku1")).Value;
        var loc = (await h.Svc.BlindReceivingLocationVerifyAsync(h.UserId, "a-01")).Value;

        // Names a purchase order number that does not exist yet; the commit creates it.
        var result = await h.Svc.CommitBlindReceiptsAsync(h.UserId, 0, new BlindReceivingCommitRequest
        {
            PoNumber = "BLIND-1",
            Receipts = [new() { Id = Guid.NewGuid(), ItemId = item.ItemId, ItemNumber = item.ItemNumber, ReceivedQty = 2, LocationId = loc.Id, LocationName = loc.Name }]
        }, null, null, null, null);

        Assert.False(result.IsError, result.IsError ? result.FirstError.Description : null);
        Assert.Equal(2, h.OnHand(h.Loc.Id));
        using var check = TestDb.Second(h.Db);
        var po = check.PoHeaders.Include(p => p.PoDetails).Single(p => p.PoNumber == "BLIND-1");
        // The created order is flagged blind, is complete, and expects exactly the 2 received.
        Assert.True(po.BlindPo);
        Assert.Equal(PoHeaderStatus.Complete, po.Status);
        Assert.Equal(2, Assert.Single(po.PoDetails).ExpectedQuantity);
    }

    [Fact]
    public async Task J27_receiving_rules()
    {
        // This Host limits putaways to the user's zones.
        using var h = new Host(restrictPutawaysToZone: true);
        var svc = h.Svc;

        // Unknown item, location and cart scans.
        Assert.Equal(ErrorType.NotFound, (await svc.ItemVerifyAsync(h.UserId, "NOPE")).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await svc.ReceivingLocationVerifyAsync(h.UserId, "X-99")).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await svc.CartVerifyAsync(h.UserId, "NO-CART")).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await svc.CommitPutawayAsync(h.UserId, 0,
            [new PutawayCommit { PoIds = [h.PoId], ItemId = h.Item.Id, LocationId = 999, Qty = 1 }], null, null)).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await svc.RecordPutawayProblemReceiptAsync(h.UserId, 0, new() { ReceiptId = 999, Qty = 1, Reason = "damaged" })).FirstError.Type);
        // An empty commit request fails validation.
        Assert.Equal(ErrorType.Validation, (await h.Svc.CommitReceiptsAsync(h.UserId, 0, new(), null, null, null, null, null, null)).FirstError.Type);

        // The user's putaways are limited to zone Z1: B-01 (Z2) is refused, A-01 accepted.
        Assert.Equal(ErrorType.Conflict, (await svc.PutawayLocationsVerifyAsync(h.UserId, "B-01")).FirstError.Type);
        Assert.False((await svc.PutawayLocationsVerifyAsync(h.UserId, "A-01")).IsError);

        // Over-receipt: the shipped commit has no over-receipt check (the group's AllowOverReceiving
        // is not read there), so 7 against 5 expected is taken and completes the PO.
        Assert.False((await h.Receive(7, h.Loc.Id, null)).IsError);
        Assert.Equal(7, h.OnHand(h.Loc.Id));

        // A closed (complete) PO offers no lines until it is reopened.
        Assert.Equal(ErrorType.Conflict, (await svc.GetPoLinesAsync(h.UserId, new() { PoIds = [h.PoId] })).FirstError.Type);
        var reopened = await svc.ReopenPosAsync(h.UserId, new() { PoIds = [h.PoId] });
        // Reopening keeps the received quantity of 7.
        Assert.Equal(7, Assert.Single(reopened.Value.PoLines).ReceivedQty);
        // An unknown order id gives NotFound.
        Assert.Equal(ErrorType.NotFound, (await svc.GetPoLinesAsync(h.UserId, new() { PoIds = [999] })).FirstError.Type);
    }
}
