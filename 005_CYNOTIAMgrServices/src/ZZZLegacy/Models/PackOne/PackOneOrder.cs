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
