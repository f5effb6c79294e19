/*
 * Drives the legacy single-box search with one free-text string and checks which kind of record
 * the text resolves to (an item, a location or an order) and what each result carries. Each test
 * builds its own LegacyHost and seeds through its Db. It then builds the search service straight
 * from that context and the host's ILegacyLocationService, so seeded rows must be saved before any
 * search runs.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search.Enums;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

#pragma warning disable CS0618

namespace CYNOTIA.Tests.Services.Legacy;

/// <summary>The legacy single-box search (OldOrderMgmtSearchService) on the SQLite stand-in. It runs
/// only LINQ (ToUpper equality and Contains), no raw SQL, so nothing here needs SQL Server; only
/// case folding differs: SQLite's upper() folds ASCII letters only, SQL Server's UPPER all letters.</summary>
public class OldSearchTests
{
    [Fact]
    public async Task Finds_an_item_a_location_and_an_order_by_their_text()
    {
        using var host = new LegacyHost();
        // PickSequence 7 is read back below from the location result, which shows the field is
        // carried into HomeGeneralSearchLocation.
        var loc = new Location { Name = "A-01", DisplayName = "A-01", LocType = LocationType.Pick, PickSequence = 7 };
        var item = host.Items("SKU-1")[0];
        item.ItemDescription = "Blue widget";
        // Making A-01 the item's home is why both the item result and the location result tag the
        // stock row as InventoryLocationType.Home.
        item.HomeLocation = loc;
        host.Db.Inventories.Add(new Inventory { ItemMaster = item, Location = loc, Quantity = 5 });
        // Saved before OrdersAsync and the searches, so every later query sees the item, the
        // location and the 5 units.
        host.Db.SaveChanges();
        await host.OrdersAsync("SKU-1", "SO-1");
        var search = new OldOrderMgmtSearchService(host.Db, host.Get<ILegacyLocationService>());

        // The lower-case text still finds SKU-1, so the item match folds case; the text is ASCII,
        // so the test holds under either database's upper-casing.
        var byItem = (await search.GetSearchResponseAsync("sku-1")).Value;
        Assert.Equal(GeneralSearchType.Item, byItem.Type);
        var found = Assert.IsType<HomeGeneralSearchItemMaster>(byItem.Result);
        var stock = Assert.Single(found.Inventories);
        Assert.Equal((5, "A-01", InventoryLocationType.Home), (stock.Quantity, stock.LocationName, stock.LocationType));
        Assert.Equal("SO-1", Assert.Single(found.OrderDetails).OrderNumber);

        // "a-01" matches no item number, and the result is a location, so the text falls through
        // to the location names.
        var byLocation = (await search.GetSearchResponseAsync("a-01")).Value;
        Assert.Equal(GeneralSearchType.Location, byLocation.Type);
        var place = Assert.IsType<HomeGeneralSearchLocation>(byLocation.Result);
        Assert.Equal((loc.Id, 7), (place.Id, place.PickSequence));
        Assert.Equal(("SKU-1", InventoryLocationType.Home), (Assert.Single(place.Inventories).ItemNumber, place.Inventories[0].LocationType));

        // "SO-1" matches neither an item nor a location here, so the result is the order.
        var byOrder = (await search.GetSearchResponseAsync("SO-1")).Value;
        Assert.Equal(GeneralSearchType.Order, byOrder.Type);
        var order = Assert.IsType<HomeGeneralSearchOrder>(byOrder.Result);
        // The single line's quantity 1 is the one OrdersAsync seeded for SKU-1.
        Assert.Equal(("SO-1", "SKU-1", 1), (order.OrderNumber, Assert.Single(order.OrderDetails).ItemNumber, order.OrderDetails[0].Quantity));

        // A partial text matching one item's description searches as if its number was scanned.
        Assert.Equal(GeneralSearchType.Item, (await search.GetSearchResponseAsync("widget")).Value.Type);
    }

    [Fact]
    public async Task Empty_unknown_text_and_the_unknown_location_are_errors()
    {
        using var host = new LegacyHost();
        var locations = host.Get<ILegacyLocationService>();
        var search = new OldOrderMgmtSearchService(host.Db, locations);

        // Whitespace-only text is a Validation error, which keeps it apart from a real miss that
        // returns NotFound.
        Assert.Equal(ErrorType.Validation, (await search.GetSearchResponseAsync("  ")).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await search.GetSearchResponseAsync("nothing")).FirstError.Type);

        // The name is read back from the database rather than written out, so the test follows
        // whichever location the service treats as unknown.
        int unknownId = await locations.GetUnknownLocationIdAsync();
        string unknownName = host.Db.Locations.AsNoTracking().Single(l => l.Id == unknownId).Name;
        var unknown = (await search.GetSearchResponseAsync(unknownName)).FirstError;
        Assert.Equal((ErrorType.Validation, "UNKNOWN location cannot be inspected."), (unknown.Type, unknown.Description));
    }
}
