using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

/// <summary>
/// One pick ticket line as listed by item, cart and order searches.
/// </summary>
public class HomeGeneralSearchPickTicketLine
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("pickTicketId")]
    public Guid PickTicketId { get; set; }

    [JsonPropertyName("lineNumber")]
    public int LineNumber { get; set; }

    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }

    [JsonPropertyName("orderNumber")]
    public string OrderNumber { get; set; }

    [JsonPropertyName("quantity")]
    public int Quantity { get; set; }

    /// <summary>
    /// Cart label, with ":compartment" when the ticket has one; null when the line is on no cart.
    /// </summary>
    [JsonPropertyName("cart")]
    public string? Cart { get; set; }

    [JsonPropertyName("batch")]
    public string Batch { get; set; }

    [JsonPropertyName("pickTicketNumber")]
    public string? PickTicketNumber { get; set; }

    /// <summary>
    /// Numeric value of the line's PickStatus.
    /// </summary>
    [JsonPropertyName("pickStatus")]
    public int PickStatus { get; set; }

    public HomeGeneralSearchPickTicketLine()
    {
        ItemNumber = string.Empty;
        OrderNumber = string.Empty;
        Batch = string.Empty;
    }
}
