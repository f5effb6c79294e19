/*
 * Seeds one item with an alias, a home location holding inventory, and an order whose pick ticket
 * line sits on a cart. It then calls ISearchService.GetSearchResponseAsync with one text at a
 * time. Each answer carries a GeneralSearchType and a Result whose runtime type depends on what
 * matched: an item, a location, an order, a cart, alias items or an item list. The first test
 * checks the detail each kind returns. The second adds an item that shares an alias and checks
 * blank, shared, partial, single-match and unmatched texts.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Search;
using CYNOTIA.Mgr.Services.Search.Models;
using CYNOTIA.Mgr.Services.Search.Models.Enums;
using ErrorOr;

namespace CYNOTIA.Tests.Services.Reports;

/// <summary>J49 general search on the SQLite stand-in; every path of SearchService runs through EF
/// LINQ, nothing here needs SQL Server.</summary>
public class SearchTests
{
    /// <summary>
    /// Returns the host, which the caller disposes, and the item, whose Id stays set after the seed
    /// clears the tracker.
    /// </summary>
    private static (ReportsHost Host, ItemMaster Item) Seed()
    {
        var host = new ReportsHost();
        var loc = new Location { Name = "A-01", DisplayName = "A-01" };
        var item = new ItemMaster { ItemNumber = "SKU-1", ItemDescription = "Blue widget", IsActive = true, HomeLocation = loc };
        var alias = new ItemAlias { Value = "ALIAS-1", ItemMasters = [item] };
        var order = new SalesOrder { OrderNumber = "SO-100" };
        var line = new ItemOrderLine { Order = order, ItemMaster = item, Quantity = 2 };
        var ticket = new PickTicket { PickTicketNumber = "SO-100-PT-1", Order = order };
        var cart = new Cart { Label = "CART-1" };
#pragma warning disable CS0618 // the search reads the cart a line is on through CurrentCart
        ticket.PickTicketLines.Add(new PickTicketLine { OrderLine = line, ItemMaster = item, Quantity = 2, CurrentCart = cart });
#pragma warning restore CS0618
        // The inventory row puts 7 units of SKU-1 at A-01, which is also the item's home location,
        // and both the item and location results report it.
        host.Seed(cart, loc, item, alias, new Inventory { ItemMaster = item, Location = loc, Quantity = 7 }, order, line, ticket);
        return (host, item);
    }

    [Fact]
    public async Task J49_general_search_finds_an_item_by_alias_a_location_and_an_order()
    {
        var (host, item) = Seed();
        using var _ = host;
        var search = host.Get<ISearchService>();

        // Lowercase text finds the upper-case alias, so matching ignores case.
        var byAlias = (await search.GetSearchResponseAsync("alias-1")).Value;
        Assert.Equal(GeneralSearchType.Item, byAlias.Type);
        var found = Assert.IsType<HomeGeneralSearchItemMaster>(byAlias.Result);
        Assert.Equal((item.Id, "A-01", 7), (found.Id, found.HomeLocation, Assert.Single(found.Inventories).Quantity));
        Assert.Equal("ALIAS-1", Assert.Single(found.ItemAliases).Value);
        Assert.Equal(("SO-100", "CART-1"), (Assert.Single(found.PickTicketLines).OrderNumber, found.PickTicketLines[0].Cart));
        // The pick ticket line's 2 units show as in-process inventory of type Picked.
        Assert.Equal((2, (int)ItemInProcessType.Picked), (Assert.Single(found.InProcessInventories).Quantity, found.InProcessInventories[0].InProcessType));

        var byLocation = (await search.GetSearchResponseAsync("a-01")).Value;
        var location = Assert.IsType<HomeGeneralSearchLocation>(byLocation.Result);
        // LocationType is Home because A-01 is the item's HomeLocation.
        Assert.Equal((GeneralSearchType.Location, "SKU-1", 7, (int)InvLocType.Home),
            (byLocation.Type, Assert.Single(location.Inventories).ItemNumber, location.Inventories[0].Quantity, location.Inventories[0].LocationType));

        var byOrder = (await search.GetSearchResponseAsync("SO-100")).Value;
        var order = Assert.IsType<HomeGeneralSearchOrder>(byOrder.Result);
        Assert.Equal((GeneralSearchType.Order, "SKU-1", 2), (byOrder.Type, Assert.Single(order.PickTicketLines).ItemNumber, order.PickTicketLines[0].Quantity));
    }

    [Fact]
    public async Task J49_search_rules_empty_text_shared_alias_partial_text_and_no_match()
    {
        var (host, item) = Seed();
        using var _ = host;
        var other = new ItemMaster { ItemNumber = "SKU-2", ItemDescription = "Red widget", IsActive = true };
        host.Seed(other, new ItemAlias { Value = "SHARED", ItemMasters = [other] });
        // Both entities are loaded tracked, so adding SKU-1 to the alias's ItemMasters and saving
        // writes a second link, and SHARED then names two items.
        host.Db.ItemAliases.Single(a => a.Value == "SHARED").ItemMasters.Add(host.Db.ItemMasters.Single(i => i.Id == item.Id));
        host.Db.SaveChanges();
        var search = host.Get<ISearchService>();

        Assert.Equal(ErrorType.Validation, (await search.GetSearchResponseAsync("  ")).FirstError.Type);
        var shared = (await search.GetSearchResponseAsync("shared")).Value;
        // An alias shared by two items gives an alias-items list rather than one item.
        Assert.Equal(2, Assert.IsType<HomeGeneralSearchAliasItems>(shared.Result).AliasItems.Count);
        var widgets = (await search.GetSearchResponseAsync("widget")).Value;
        // Text found in both descriptions gives an item list, here in item-number order.
        Assert.Equal(["SKU-1", "SKU-2"], Assert.IsType<HomeGeneralSearchItems>(widgets.Result).Items.Select(i => i.ItemNumber));
        // Text matching one description alone returns that item's full detail, not a list.
        Assert.Equal("SKU-2", Assert.IsType<HomeGeneralSearchItemMaster>((await search.GetSearchResponseAsync("red")).Value.Result).ItemNumber);
        var cart = (await search.GetSearchResponseAsync("cart-1")).Value;
        Assert.Equal((GeneralSearchType.Cart, "SO-100"), (cart.Type, Assert.Single(Assert.IsType<HomeGeneralSearchCart>(cart.Result).PickTicketLines).OrderNumber));
        Assert.Equal(ErrorType.NotFound, (await search.GetSearchResponseAsync("nothing-here")).FirstError.Type);
    }
}
