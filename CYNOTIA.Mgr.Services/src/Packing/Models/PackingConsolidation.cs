using System.Text.Json.Serialization;
namespace CYNOTIA.Mgr.Services.Packing.Models;

/// <summary>
/// A consolidation that contains pick lines to be packed together.
/// <para>
/// Lines are delivered flat to keep client-side grouping simple.
/// </para>
/// </summary>
public class PackingConsolidation
{
    /// <summary>
    /// Seeds every string and collection a client reads without a null check; ConsolidationBarcode,
    /// ActiveDeviceName, ActivePrintStationName and Lines are left unset and stay null until a
    /// caller fills them.
    /// </summary>
    public PackingConsolidation()
    {
        ConsolidationNumber = string.Empty;
        ConsolidationNotes = string.Empty;
        OrderNumber = string.Empty;
        CartLabel = string.Empty;
        CartCompartment = string.Empty;
        ShippingMethod = string.Empty;
        // ItemsAndAliases is a HashSet of a class without its own equality, so two entries with
        // the same numbers and aliases are both kept; the set only drops the same instance added
        // twice.
        ItemsAndAliases = [];
        // CartLabels starts empty, so a consolidation with no carts serializes an empty list
        // rather than null, and CartLabel stays an empty string in that case.
        CartLabels = [];
        PickTicketNumbers = [];
        // PickTicketCarts carries one entry per pick ticket, so a client can tell which ticket a
        // scanned cart belongs to even when several tickets share the consolidation.
        PickTicketCarts = [];
    }

    /// <summary>
    /// The row's id.
    /// </summary>
    [JsonPropertyName("rowId")]
    public int RowId { get; set; }

    /// <summary>
    /// The consolidation's id.
    /// </summary>
    [JsonPropertyName("consolidationId")]
    public Guid ConsolidationId { get; set; }

    /// <summary>
    /// The order's id. For multi-order batches this is one representative order — use
    /// <see cref="PickTicketNumbers"/> for the unique set across the group.
    /// </summary>
    [JsonPropertyName("orderId")]
    public Guid OrderId { get; set; }

    /// <summary>
    /// The order's number.
    /// </summary>
    [JsonPropertyName("orderNumber")]
    public string OrderNumber { get; set; }

    /// <summary>
    /// The consolidation's number.
    /// </summary>
    [JsonPropertyName("consolidationNumber")]
    public string ConsolidationNumber { get; set; }

    /// <summary>
    /// The consolidation's barcode.
    /// </summary>
    [JsonPropertyName("consolidationBarcode")]
    public string ConsolidationBarcode { get; set; }

    /// <summary>
    /// The consolidation's notes.
    /// </summary>
    [JsonPropertyName("consolidationNotes")]
    public string ConsolidationNotes { get; set; }

    /// <summary>
    /// The id of the first cart linked to the first ticket in the group (or null when no ticket has a
    /// cart).
    /// </summary>
    [JsonPropertyName("cartId")]
    public int? CartId { get; set; }

    /// <summary>
    /// Fallback/legacy cart label — same value as the first entry in <see cref="CartLabels"/>.
    /// </summary>
    [JsonPropertyName("cartLabel")]
    public string CartLabel { get; set; }

    /// <summary>
    /// Every unique cart label across the consolidation's pick tickets.
    /// </summary>
    [JsonPropertyName("cartLabels")]
    public List<string> CartLabels { get; set; }

    /// <summary>
    /// Unique pick ticket numbers in this consolidation (for multi-order packages, shows all orders
    /// that will ship together).
    /// </summary>
    [JsonPropertyName("pickTicketNumbers")]
    public List<string> PickTicketNumbers { get; set; }

    /// <summary>
    /// Per-ticket cart lineage (one consolidation hosts multiple pick tickets
    /// whose orders all ship together).
    /// </summary>
    [JsonPropertyName("pickTicketCarts")]
    public List<PackingConsolidationPickTicketCart> PickTicketCarts { get; set; }

    /// <summary>
    /// Compartment of the first cart in the group.
    /// </summary>
    [JsonPropertyName("cartCompartmentId")]
    public int? CartCompartmentId { get; set; }

    /// <summary>
    /// The consolidation's cart's compartment.
    /// </summary>
    [JsonPropertyName("cartCompartment")]
    public string CartCompartment { get; set; }

    /// <summary>
    /// The consolidation's status.
    /// </summary>
    [JsonPropertyName("consolidationStatus")]
    public int ConsolidationStatus { get; set; }

    /// <summary>
    /// The consolidation's pick status.
    /// </summary>
    [JsonPropertyName("pickStatus")]
    public int PickStatus { get; set; }

    /// <summary>
    /// Shipping method of the first order in the group.
    /// </summary>
    [JsonPropertyName("shippingMethod")]
    public string ShippingMethod { get; set; }

    /// <summary>
    /// The total cube of all pick lines in this consolidation.
    /// </summary>
    [JsonPropertyName("totalCube")]
    public decimal TotalCube { get; set; }

    /// <summary>
    /// The total weight of all pick lines in this consolidation.
    /// </summary>
    [JsonPropertyName("totalWeight")]
    public decimal TotalWeight { get; set; }

    /// <summary>
    /// True when the consolidation uses the Single-SKU path.
    /// </summary>
    [JsonPropertyName("isSingleSku")]
    public bool IsSingleSku { get; set; }

    /// <summary>
    /// The consolidation's hashset of item numbers and their item aliases for fast barcode matching.
    /// </summary>
    [JsonPropertyName("itemsAndAliases")]
    public HashSet<PackingConsolidationItemNumberItemAlias> ItemsAndAliases { get; set; }

    /// <summary>
    /// The active device ID of the consolidation.
    /// </summary>
    [JsonPropertyName("activeDeviceId")]
    public int? ActiveDeviceId { get; set; }

    /// <summary>
    /// The active device name of the consolidation.
    /// </summary>
    [JsonPropertyName("activeDeviceName")]
    public string ActiveDeviceName { get; set; }

    /// <summary>
    /// The active print station ID of the consolidation.
    /// </summary>
    [JsonPropertyName("activePrintStationId")]
    public int? ActivePrintStationId { get; set; }

    /// <summary>
    /// The active print station name of the consolidation.
    /// </summary>
    [JsonPropertyName("activePrintStationName")]
    public string ActivePrintStationName { get; set; }

    /// <summary>
    /// Lines are sent flat rather than nested per ticket; the constructor does not set this, so a
    /// consolidation built without lines serializes "lines" as null instead of an empty array.
    /// </summary>
    [JsonPropertyName("lines")]
    public IEnumerable<PackingConsolidationLine> Lines { get; set; }
}
