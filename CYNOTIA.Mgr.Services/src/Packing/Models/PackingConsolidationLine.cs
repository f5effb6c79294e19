using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Packing.Models;

/// <summary>
/// A flat pick line projected for mobile packing, tagged with its consolidation context.
/// </summary>
public class PackingConsolidationLine
{
    /// <summary>
    /// ItemAliases is typed as IEnumerable but starts as an empty List, so a line without aliases
    /// serializes as an empty array; OrderLineNotes, ItemDescription, ItemImageUrl, CartLabel and
    /// CartCompartment are not set here and may stay null.
    /// </summary>
    public PackingConsolidationLine()
    {
        ConsolidationNumber = string.Empty;
        ItemNumber = string.Empty;
        ItemAliases = new List<FlatItemAlias>();
    }

    /// <summary>
    /// The consolidation's pick line's id.
    /// </summary>
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// The consolidation's pick line's id.
    /// </summary>
    [JsonPropertyName("consolidationLineId")]
    public Guid ConsolidationLineId { get; set; }

    /// <summary>
    /// The consolidation's id.
    /// </summary>
    [JsonPropertyName("consolidationId")]
    public Guid ConsolidationId { get; set; }

    /// <summary>
    /// The consolidation's number.
    /// </summary>
    [JsonPropertyName("consolidationNumber")]
    public string ConsolidationNumber { get; set; }

    /// <summary>
    /// The consolidation's pick line's line number.
    /// </summary>
    [JsonPropertyName("lineNumber")]
    public int LineNumber { get; set; }

    /// <summary>
    /// The consolidation's pick line's status.
    /// </summary>
    [JsonPropertyName("status")]
    public int Status { get; set; }

    /// <summary>
    /// The consolidation's pick line's pack status.
    /// </summary>
    [JsonPropertyName("packStatus")]
    public int PackStatus { get; set; }

    /// <summary>
    /// The consolidation's pick line's quantity.
    /// </summary>
    [JsonPropertyName("quantity")]
    public int Quantity { get; set; }

    /// <summary>
    /// The consolidation's pick line's picked quantity.
    /// </summary>
    [JsonPropertyName("pickedQuantity")]
    public int PickedQuantity { get; set; }

    /// <summary>
    /// The consolidation's pick line's packed quantity.
    /// </summary>
    [JsonPropertyName("packedQuantity")]
    public int PackedQuantity { get; set; }

    /// <summary>
    /// The consolidation's pick line's shorted quantity.
    /// </summary>
    [JsonPropertyName("shortedQuantity")]
    public int ShortedQuantity { get; set; }

    /// <summary>
    /// The consolidation's pick line's notes.
    /// </summary>
    [JsonPropertyName("orderLineNotes")]
    public string OrderLineNotes { get; set; }

    /// <summary>
    /// The item's id.
    /// </summary>
    [JsonPropertyName("itemId")]
    public int ItemId { get; set; }

    /// <summary>
    /// The item's number.
    /// </summary>
    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }

    /// <summary>
    /// The item's description.
    /// </summary>
    [JsonPropertyName("itemDescription")]
    public string ItemDescription { get; set; }

    /// <summary>
    /// The item's image URL.
    /// </summary>
    [JsonPropertyName("itemImageUrl")]
    public string ItemImageUrl { get; set; }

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
    /// the consolidation's pick line's cart label.
    /// </summary>
    [JsonPropertyName("cartLabel")]
    public string CartLabel { get; set; }

    /// <summary>
    /// the consolidation's pick line's cart compartment.
    /// </summary>
    [JsonPropertyName("cartCompartment")]
    public string CartCompartment { get; set; }

    /// <summary>
    /// Whether this pick is overflow rather than primary.
    /// </summary>
    [JsonPropertyName("hasOverflow")]
    public bool HasOverflow { get; set; }

    /// <summary>
    /// The consolidation's pick line's cube.
    /// </summary>
    [JsonPropertyName("totalCube")]
    public decimal TotalCube { get; set; }

    /// <summary>
    /// The consolidation's pick line's weight.
    /// </summary>
    [JsonPropertyName("totalWeight")]
    public decimal TotalWeight { get; set; }

    /// <summary>
    /// Null when the line is not yet linked to shipment details; the client should treat null as a
    /// missing link rather than a zero id.
    /// </summary>
    [JsonPropertyName("shipmentDetailsId")]
    public Guid? ShipmentDetailsId { get; set; }

    /// <summary>
    /// Count of print documents tied to this line, sent with the line so the client needs no
    /// separate query.
    /// </summary>
    [JsonPropertyName("printDocsCount")]
    public int PrintDocsCount { get; set; }

    /// <summary>
    /// Count of shipping packages tied to this line; zero means nothing has been packaged for it
    /// yet.
    /// </summary>
    [JsonPropertyName("shippingPackageCount")]
    public int ShippingPackageCount { get; set; }

    /// <summary>
    /// Aliases let a scanned barcode match this line by alternate codes as well as by ItemNumber.
    /// </summary>
    [JsonPropertyName("itemAliases")]
    public IEnumerable<FlatItemAlias> ItemAliases { get; set; }
}
