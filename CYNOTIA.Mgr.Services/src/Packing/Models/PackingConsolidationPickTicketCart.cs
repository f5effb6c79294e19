using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Packing.Models;

/// <summary>
/// Cart lineage for one pick ticket inside a consolidation, so the client can tell which ticket a
/// scanned cart belongs to without another round trip.
/// </summary>
public class PackingConsolidationPickTicketCart
{
    /// <summary>
    /// Strings default to empty so a ticket without a cart serializes as empty strings rather than
    /// null; CartId and CartCompartmentId stay null in that case.
    /// </summary>
    public PackingConsolidationPickTicketCart()
    {
        PickTicketNumber = string.Empty;
        CartLabel = string.Empty;
        CartCompartment = string.Empty;
    }

    [JsonPropertyName("pickTicketNumber")]
    public string PickTicketNumber { get; set; }

    [JsonPropertyName("cartId")]
    public int? CartId { get; set; }

    [JsonPropertyName("cartLabel")]
    public string CartLabel { get; set; }

    [JsonPropertyName("cartCompartmentId")]
    public int? CartCompartmentId { get; set; }

    [JsonPropertyName("cartCompartment")]
    public string CartCompartment { get; set; }

    /// <summary>
    /// Pick status of this ticket alone, which can differ from the status on the consolidation that
    /// holds it.
    /// </summary>
    [JsonPropertyName("pickStatus")]
    public int PickStatus { get; set; }
}
