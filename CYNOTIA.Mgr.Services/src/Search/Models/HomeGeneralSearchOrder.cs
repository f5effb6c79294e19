using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

/// <summary>
/// A searched sales order with the lines of all its pick tickets.
/// </summary>
public class HomeGeneralSearchOrder
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("orderNumber")]
    public string OrderNumber { get; set; }

    /// <summary>
    /// Numeric value of the order's OrderStatus.
    /// </summary>
    [JsonPropertyName("orderStatus")]
    public int OrderStatus { get; set; }

    [JsonPropertyName("pickTicketLines")]
    public List<HomeGeneralSearchPickTicketLine> PickTicketLines { get; set; }

    public HomeGeneralSearchOrder()
    {
        OrderNumber = string.Empty;
        PickTicketLines = [];
    }
}
