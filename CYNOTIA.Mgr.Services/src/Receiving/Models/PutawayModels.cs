using CYNOTIA.Mgr.Services.Receiving.Enums;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Receiving.Models;

// Putaway shapes of IReceivingService, written from what ReceivingService reads and sets.

/// <summary>One putaway: a quantity of an item from a cart (and compartment) into a location.</summary>
public class PutawayCommit
{
    public List<int> PoIds { get; set; } = new();
    public int ItemId { get; set; }
    public int LocationId { get; set; }
    public int? CartId { get; set; }
    public int? CartCompartmentId { get; set; }
    public string? LotNumber { get; set; }
    public int Qty { get; set; }
}

public class PutawayCommitResponse
{
    public bool AllPutawaysComplete { get; set; }
}

/// <summary>One worklist row: receipts of one item on one cart/compartment/lot.</summary>
public class PutawayItem
{
    public int Id { get; set; }
    public int ReceiptId { get; set; }
    public int ReceivedQty { get; set; }
    public int BackorderQty { get; set; }
    public int ItemId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string ItemDescription { get; set; } = string.Empty;
    public string ItemImageUrl { get; set; } = string.Empty;
    public string PutawayZone { get; set; } = string.Empty;
    public string PreferredLocation { get; set; } = string.Empty;
    public int PutawaySequence { get; set; }
    public bool RequireLotNumber { get; set; }
    public int LotId { get; set; }
    public string LotNumber { get; set; } = string.Empty;
    public string LotCreatedDateTime { get; set; } = string.Empty;
    public string LotExpirationDateTime { get; set; } = string.Empty;
    public int CartId { get; set; }
    public string CartName { get; set; } = string.Empty;
    public int? CartCompartmentId { get; set; }
    public string CartCompartmentName { get; set; } = string.Empty;
    public IEnumerable<FlatItemAlias> ItemAliases { get; set; } = [];
    public List<PutawayReceipt> PoNumbers { get; set; } = new();
}

/// <summary>A PO line's share of a putaway worklist row.</summary>
public class PutawayReceipt
{
    public int Id { get; set; }
    public string PoNumber { get; set; } = string.Empty;
    public int LineNumber { get; set; }
    public int Qty { get; set; }
}

/// <summary>On hand and on hold totals of one item.</summary>
public class InventoryAggregateInfo
{
    public int OnHandQty { get; set; }
    public int OnHoldQty { get; set; }
}

/// <summary>How to look for empty putaway locations for an item.</summary>
public class PutawayGetEmptyLocs
{
    public int ItemId { get; set; }
    public PutawayEmptyLocSelectionType SelectionType { get; set; }
    /// <summary>For zone: the zone to search; else the item's putaway zone.</summary>
    public int? ZoneId { get; set; }
    /// <summary>For proximity: the location to search near.</summary>
    public string? LocationName { get; set; }
}

public class PutawaySuggestedLocation
{
    public int LocationId { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public string ZoneName { get; set; } = string.Empty;
    /// <summary>Home, Dedicated, Existing, Empty or PreferredPutaway.</summary>
    public string LocType { get; set; } = string.Empty;
    public int PutawaySequence { get; set; }
    /// <summary>The item's quantity already there.</summary>
    public int Quantity { get; set; }
}

/// <summary>A receipt that could not be put away as received.</summary>
public class PutawayRecordProblemReceiptRequest
{
    public int ReceiptId { get; set; }
    public int Qty { get; set; }
    public string Reason { get; set; } = string.Empty;
}
