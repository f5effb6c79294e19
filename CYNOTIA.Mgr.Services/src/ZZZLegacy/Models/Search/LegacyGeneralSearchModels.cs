using CYNOTIA.Mgr.Services.Search.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search;

// Legacy shapes of the general-search result that OldOrderMgmtSearchService returns, with only the
// members the service sets. Shapes that match Search/Models exactly (alias item(s), items, item
// alias) are reused from there.

/// <summary>Legacy search result: which kind matched, and the matching object.</summary>
public class HomeGeneralSearchResponse
{
    public GeneralSearchType Type { get; init; }
    public required object Result { get; init; }
}

/// <summary>An item match with stock, order lines, aliases and in-process stock.</summary>
public class HomeGeneralSearchItemMaster
{
    public int Id { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string? ItemDescription { get; set; }
    public string Category { get; set; } = string.Empty;
    public string HomeLocation { get; set; } = string.Empty;
    public string ImageUrl { get; set; } = string.Empty;
    public List<HomeGeneralSearchItemAlias> ItemAliases { get; set; } = [];
    public List<HomeGeneralSearchInventory> Inventories { get; set; } = [];
    public List<HomeGeneralSearchOrderDetail> OrderDetails { get; set; } = [];
    public List<HomeGeneralSearchInProcessInventory> InProcessInventories { get; set; } = [];
}

/// <summary>One stock row (or empty owned slot) of an item or location match.</summary>
public class HomeGeneralSearchInventory
{
    public int RowId { get; set; }
    public int? InventoryId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public int LocationId { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public InventoryLocationType LocationType { get; set; }
    public string Zone { get; set; } = string.Empty;
    public string LotNumber { get; set; } = string.Empty;
    public string LotExpirationDateTime { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public string CreatedDateTime { get; set; } = string.Empty;
    public string UpdatedDateTime { get; set; } = string.Empty;
}

/// <summary>Stock on a cart or received but not put away.</summary>
public class HomeGeneralSearchInProcessInventory
{
    public int RowId { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public InProcessInventoryType InProcessType { get; set; }
    public int Quantity { get; set; }
}

/// <summary>A legacy order line in a search result.</summary>
public class HomeGeneralSearchOrderDetail
{
    public int Id { get; set; }
    public int LineId { get; set; }
    public int LineNumber { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string OrderNumber { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public string Cart { get; set; } = string.Empty;
    public string Batch { get; set; } = string.Empty;
}

/// <summary>A PO receipt on a cart.</summary>
public class HomeGeneralSearchPoDetail
{
    public int Id { get; set; }
    public string PoNumber { get; set; } = string.Empty;
    public string ItemNumber { get; set; } = string.Empty;
    public int Quantity { get; set; }
}

/// <summary>A cart match with its order lines and PO receipts.</summary>
public class HomeGeneralSearchCart
{
    public int Id { get; set; }
    public string Label { get; set; } = string.Empty;
    public string CartTypes { get; set; } = string.Empty;
    public List<HomeGeneralSearchOrderDetail> OrderDetails { get; set; } = [];
    public List<HomeGeneralSearchPoDetail> PoDetails { get; set; } = [];
}

/// <summary>An order-number match with its lines.</summary>
public class HomeGeneralSearchOrder
{
    public int Id { get; set; }
    public string OrderNumber { get; set; } = string.Empty;
    public int OrderStatus { get; set; }
    public List<HomeGeneralSearchOrderDetail> OrderDetails { get; set; } = [];
}

/// <summary>A location match with its stock and owned empty slots.</summary>
public class HomeGeneralSearchLocation
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int LocationType { get; set; }
    public int PickSequence { get; set; }
    public List<HomeGeneralSearchInventory> Inventories { get; set; } = [];
}
