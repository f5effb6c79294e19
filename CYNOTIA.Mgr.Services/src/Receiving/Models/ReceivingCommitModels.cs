namespace CYNOTIA.Mgr.Services.Receiving.Models;

// Request and response shapes of IReceivingService, written from what ReceivingService reads and
// sets (the first commit named them but did not ship them).

/// <summary>PO receipts from the handheld (also called ReceivingCommitRequest in the pieces).</summary>
public class ReceivingCommitReceiptsRequest
{
    public List<ReceivingCommitReceipt> Receipts { get; set; } = new();
}

/// <summary>One receipt row against a PO line, into a location or onto a cart.</summary>
public class ReceivingCommitReceipt
{
    /// <summary>The client's row id, echoed back in the response.</summary>
    public Guid RowId { get; set; }
    public int PoLineId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public int ReceivedQty { get; set; }
    public bool RequireLotNumber { get; set; }
    public string LotNumber { get; set; } = string.Empty;
    public string LotExpirationDateTime { get; set; } = string.Empty;
    public int? LocationId { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public int? CartId { get; set; }
    public string CartName { get; set; } = string.Empty;
    public int? CartCompartmentId { get; set; }
}

public class ReceivingCommitResponse
{
    public List<ReceivingCommitResponseReceipt> CommittedReceipts { get; set; } = new();
}

public class ReceivingCommitResponseReceipt
{
    public Guid RowId { get; set; }
    public int Quantity { get; set; }
}

/// <summary>Blind receipts: the PO is found by number or created.</summary>
public class BlindReceivingCommitRequest
{
    public string PoNumber { get; set; } = string.Empty;
    public int? ClientId { get; set; }
    public string ClientPrefix { get; set; } = string.Empty;
    public List<BlindReceivingReceipt> Receipts { get; set; } = new();
}

public class BlindReceivingReceipt
{
    /// <summary>The client's row id, returned in BlindReceivingCommitResponse.RowIds.</summary>
    public Guid Id { get; set; }
    public int ItemId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string ItemDescription { get; set; } = string.Empty;
    public int ReceivedQty { get; set; }
    public bool RequireLotNumber { get; set; }
    public string LotNumber { get; set; } = string.Empty;
    public string LotExpirationDateTime { get; set; } = string.Empty;
    public int? LocationId { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public int? CartId { get; set; }
    public string CartName { get; set; } = string.Empty;
    public int? CartCompartmentId { get; set; }
}

public class BlindReceivingCommitResponse
{
    public List<Guid> RowIds { get; set; } = new();
}

/// <summary>An item found by number or alias during blind receiving.</summary>
public class BlindReceivingItemVerifyResponse
{
    public int ItemId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string ItemDescription { get; set; } = string.Empty;
    public string ItemImageUrl { get; set; } = string.Empty;
    public bool RequireLotNumber { get; set; }
    /// <summary>Units per scan: the alias quantity when an alias was scanned, else 1.</summary>
    public int Quantity { get; set; }
}

/// <summary>Which POs to read (or reopen) lines for.</summary>
public class ReceivingGetPoLinesModel
{
    public List<int> PoIds { get; set; } = new();
}

public class ReceivingGetPoLinesResponse
{
    public List<ReceivingPoLine> PoLines { get; set; } = new();
}

public class ReceivingCart
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public List<ReceivingCartCompartment> Compartments { get; set; } = new();
}

public class ReceivingCartCompartment
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class ReceivingLocation
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string ZoneName { get; set; } = string.Empty;
    public string LocationType { get; set; } = string.Empty;
}
