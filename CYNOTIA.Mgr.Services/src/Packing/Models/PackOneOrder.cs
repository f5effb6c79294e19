using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Packing.Models;

/// <summary>
/// A pack-one entry: a consolidation prepared for pack-one mode.
/// </summary>
public class PackOneOrder()
{
    /// <summary>
    /// The consolidation's id.
    /// </summary>
    [JsonPropertyName("consolidationId")]
    public Guid ConsolidationId { get; set; }

    /// <summary>
    /// The consolidation's order's id.
    /// </summary>
    [JsonPropertyName("orderId")]
    public Guid OrderId { get; set; }

    /// <summary>
    /// The consolidations order's number.
    /// </summary>
    [JsonPropertyName("orderNumber")]
    public string OrderNumber { get; set; } = string.Empty;

    /// <summary>
    /// The consolidation's number.
    /// </summary>
    [JsonPropertyName("consolidationNumber")]
    public string ConsolidationNumber { get; set; } = string.Empty;

    /// <summary>
    /// The consolidation's barcode.
    /// </summary>
    [JsonPropertyName("consolidationBarcode")]
    public string ConsolidationBarcode { get; set; }

    /// <summary>
    /// The consolidation's notes.
    /// </summary>
    [JsonPropertyName("consolidationNotes")]
    public string? ConsolidationNotes { get; set; } = string.Empty;

    /// <summary>
    /// The consolidation's status.
    /// </summary>
    [JsonPropertyName("consolidationStatus")]
    public int ConsolidationStatus { get; set; }

    /// <summary>
    /// The consolidation cart's id.
    /// </summary>
    [JsonPropertyName("cartId")]
    public int? CartId { get; set; }

    /// <summary>
    /// The consolidation's cart's label.
    /// </summary>
    [JsonPropertyName("cartLabel")]
    public string? CartLabel { get; set; } = string.Empty;

    /// <summary>
    /// The consolidation cart's compartment's id.
    /// </summary>
    [JsonPropertyName("cartCompartmentId")]
    public int? CartCompartmentId { get; set; }

    /// <summary>
    /// The consolidation's cart's compartment.
    /// </summary>
    [JsonPropertyName("cartCompartment")]
    public string? CartCompartment { get; set; } = string.Empty;

    /// <summary>
    /// The consolidation's pick line's item's id.
    /// </summary>
    [JsonPropertyName("itemId")]
    public int ItemId { get; set; }

    /// <summary>
    /// The consolidation's pick line's item's number.
    /// </summary>
    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; } = string.Empty;

    /// <summary>
    /// The consolidation's pick line's item's description.
    /// </summary>
    [JsonPropertyName("itemDescription")]
    public string ItemDescription { get; set; } = string.Empty;

    /// <summary>
    /// The consolidation's pick line's item's image URL.
    /// </summary>
    [JsonPropertyName("itemImageUrl")]
    public string? ItemImageUrl { get; set; } = string.Empty;

    /// <summary>
    /// Whether the item is lot tracked.
    /// </summary>
    [JsonPropertyName("itemRequiresLot")]
    public bool ItemRequiresLot { get; set; }

    /// <summary>
    /// Whether the item is serial tracked.
    /// </summary>
    [JsonPropertyName("itemRequiresSerial")]
    public bool ItemRequiresSerial { get; set; }

    /// <summary>
    /// The consolidation's line's packed quantity.
    /// </summary>
    [JsonPropertyName("packedQuantity")]
    public int PackedQuantity { get; set; }

    /// <summary>
    /// The consolidation's line expected quantity.
    /// </summary>
    [JsonPropertyName("expectedQuantity")]
    public int ExpectedQuantity { get; set; }

    /// <summary>
    /// The consolidation's line's shorted quantity.
    /// </summary>
    [JsonPropertyName("shortedQuantity")]
    public int ShortedQuantity { get; set; }

    /// <summary>
    /// The consolidation's line's pack status.
    /// </summary>
    [JsonPropertyName("packStatus")]
    public int PackStatus { get; set; }

    /// <summary>
    /// The consolidation's line's pick status.
    /// </summary>
    [JsonPropertyName("pickStatus")]
    public int PickStatus { get; set; }

    /// <summary>
    /// The consolidation's line's shipping method.
    /// </summary>
    [JsonPropertyName("shippingMethod")]
    public string? ShippingMethod { get; set; } = string.Empty;

    /// <summary>
    /// The consolidation's line's shipment's details id.
    /// </summary>
    [JsonPropertyName("shipmentDetailsId")]
    public Guid? ShipmentDetailsId { get; set; }

    /// <summary>
    /// The consolidation's line's print message count.
    /// </summary>
    [JsonPropertyName("printMessageCount")]
    public int PrintMessageCount { get; set; }

    /// <summary>
    /// Packed quantity per consolidation line for this order.
    /// </summary>
    [JsonPropertyName("packedQtyByConsolidationLine")]
    public Dictionary<Guid, int> PackedQtyByConsolidationLine { get; set; } = [];    
    
    /// <summary>
    /// Expected quantity per consolidation line for this order.
    /// </summary>
    [JsonPropertyName("expectedQtyByConsolidationLine")]
    public Dictionary<Guid, int> ExpectedQtyByConsolidationLine { get; set; } = [];

    /// <summary>
    /// Short quantity per consolidation line for this order.
    /// </summary>
    [JsonPropertyName("shortedQtyByConsolidationLine")]
    public Dictionary<Guid, int> ShortedQtyByConsolidationLine { get; set; } = [];

    /// <summary>
    /// Aliases for barcode matching; the default is empty, so an order without aliases serializes
    /// as an empty array.
    /// </summary>
    [JsonPropertyName("itemAliases")]
    public IEnumerable<FlatItemAlias> ItemAliases { get; set; } = [];
}
