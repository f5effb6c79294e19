namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models.PackOne;

/// <summary>A pack-one entry of a legacy batch: one order line of a single-item order, with its cart
/// compartment.</summary>
[Obsolete("Legacy pack-one model.")]
public class PackOneOrder
{
    public int OrderId { get; set; }
    public string OrderNumber { get; set; } = string.Empty;
    public int OrderLineId { get; set; }
    public int? BatchId { get; set; }
    public int? CartCompartmentId { get; set; }
    public string CartCompartment { get; set; } = string.Empty;
    public string CartLabel { get; set; } = string.Empty;
    public int ItemId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string ItemDescription { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public int PickedQuantity { get; set; }
    public int PackedQuantity { get; set; }
    public bool IsPackedOrVerified { get; set; }
}

/// <summary>Orders of one pack-one cart type to batch; the orders are split into batches of as many
/// orders as the cart type has compartments. OrderLockAction gets the ids each batch locks.</summary>
[Obsolete("Legacy pack-one model.")]
public readonly record struct OldOrderMgmtPackOneBatchOrders(int CartTypeId, IEnumerable<int> OrderIds, Action<IEnumerable<int>>? OrderLockAction = null);

/// <summary>The packout of one pack-one order: the box it went into and what of each line went in.
/// Sizes left out come from the box config, when one is given.</summary>
[Obsolete("Legacy pack-one model.")]
public class PackOneCompletePackout
{
    public int OrderId { get; set; }
    public int? BoxConfigId { get; set; }
    public decimal? ShippingBoxLength { get; set; }
    public decimal? ShippingBoxWidth { get; set; }
    public decimal? ShippingBoxHeight { get; set; }
    public decimal? ShippingBoxWeight { get; set; }
    public string? RecordedLpn { get; set; }
    public List<PackOneCompletePackoutDetail> Details { get; set; } = [];
}

[Obsolete("Legacy pack-one model.")]
public class PackOneCompletePackoutDetail
{
    public int OrderLineId { get; set; }
    public string? LotNumber { get; set; }
    public string? SerialNumber { get; set; }
    public int Qty { get; set; }
}
