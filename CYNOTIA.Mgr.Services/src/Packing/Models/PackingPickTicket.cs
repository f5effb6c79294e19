using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Packing.Models;

public class PackingPickTicket
{
    /// <summary>
    /// Defaults strings and collections for the client; PickTicketBarcode, ActiveDeviceName and
    /// ActivePrintStationName are not set here and may serialize as null.
    /// </summary>
    public PackingPickTicket()
    {
        PickTicketNumber = string.Empty;
        PickTicketNotes = string.Empty;
        OrderNumber = string.Empty;
        CartLabel = string.Empty;
        CartCompartment = string.Empty;
        ShippingMethod = string.Empty;
        // A HashSet of a class without its own equality keeps entries that are equal by content
        // and drops only the same instance added twice.
        ItemsAndAliases = [];
        // CartLabels starts empty, so a ticket with no linked cart yields an empty list and
        // CartLabel stays an empty string.
        CartLabels = [];
    }

    /// <summary>
    /// The row's id.
    /// </summary>
    [JsonPropertyName("rowId")]
    public int RowId { get; set; }

    /// <summary>
    /// The pick ticket's id.
    /// </summary>
    [JsonPropertyName("pickTicketId")]
    public Guid PickTicketId { get; set; }

    /// <summary>
    /// The pick ticket's order's id.
    /// </summary>
    [JsonPropertyName("orderId")]
    public Guid OrderId { get; set; }

    /// <summary>
    /// The pick ticket's order's number.
    /// </summary>
    [JsonPropertyName("orderNumber")]
    public string OrderNumber { get; set; }

    /// <summary>
    /// The pick ticket's number.
    /// </summary>
    [JsonPropertyName("pickTicketNumber")]
    public string PickTicketNumber { get; set; }

    /// <summary>
    /// The pick ticket's barcode.
    /// </summary>
    [JsonPropertyName("pickTicketBarcode")]
    public string PickTicketBarcode { get; set; }

    /// <summary>
    /// The pick ticket's notes.
    /// </summary>
    [JsonPropertyName("pickTicketNotes")]
    public string PickTicketNotes { get; set; }

    /// <summary>
    /// The id of the first cart linked to this pick ticket. May be null.
    /// </summary>
    [JsonPropertyName("cartId")]
    public int? CartId { get; set; }

    /// <summary>
    /// The pick ticket's cart's label.
    /// </summary>
    [JsonPropertyName("cartLabel")]
    public string CartLabel { get; set; }

    /// <summary>
    /// All cart labels available, multiple carts may be linked to a pick ticket.
    /// </summary>
    [JsonPropertyName("cartLabels")]
    public List<string> CartLabels { get; set; }

    /// <summary>
    /// The pick ticket's first linked cart's compartment id. May be null.
    /// </summary>
    [JsonPropertyName("cartCompartmentId")]
    public int? CartCompartmentId { get; set; }

    /// <summary>
    /// The pick ticket's cart's compartment.
    /// </summary>
    [JsonPropertyName("cartCompartment")]
    public string CartCompartment { get; set; }

    /// <summary>
    /// The pick ticket's status.
    /// </summary>
    [JsonPropertyName("pickTicketStatus")]
    public int PickTicketStatus { get; set; }

    /// <summary>
    /// The pick ticket's pick status.
    /// </summary>
    [JsonPropertyName("pickStatus")]
    public int PickStatus { get; set; }

    /// <summary>
    /// The pick ticket's shipping method.
    /// </summary>
    [JsonPropertyName("shippingMethod")]
    public string ShippingMethod { get; set; }

    /// <summary>
    /// The pick ticket's total cube.
    /// </summary>
    [JsonPropertyName("totalCube")]
    public decimal TotalCube { get; set; }

    /// <summary>
    /// The pick ticket's total weight.
    /// </summary>
    [JsonPropertyName("totalWeight")]
    public decimal TotalWeight { get; set; }

    /// <summary>
    /// Indicates whether the pick ticket's active operation is single SKU.
    /// </summary>
    [JsonPropertyName("isSingleSku")]
    public bool IsSingleSku { get; set; }

    /// <summary>
    /// The pick ticket's hashset of item numbers and their item aliases for fast barcode matching.
    /// </summary>
    [JsonPropertyName("itemsAndAliases")]
    public HashSet<PackingPickTicketItemNumberItemAlias> ItemsAndAliases { get; set; }

    /// <summary>
    /// The active device ID of the pick ticket.
    /// </summary>
    [JsonPropertyName("activeDeviceId")]
    public int? ActiveDeviceId { get; set; }

    /// <summary>
    /// The active device name of the pick ticket.
    /// </summary>
    [JsonPropertyName("activeDeviceName")]
    public string ActiveDeviceName { get; set; }

    /// <summary>
    /// The active print station ID of the pick ticket.
    /// </summary>
    [JsonPropertyName("activePrintStationId")]
    public int? ActivePrintStationId { get; set; }

    /// <summary>
    /// The active print station name of the pick ticket.
    /// </summary>
    [JsonPropertyName("activePrintStationName")]
    public string ActivePrintStationName { get; set; }
}
