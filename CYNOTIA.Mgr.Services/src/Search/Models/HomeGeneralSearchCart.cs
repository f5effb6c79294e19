/*
 * Shapes a cart search result for JSON output, with lower-camel names set by attributes, and holds
 * the cart's pick ticket lines, consolidation lines and purchase order details as nested lists.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

public class HomeGeneralSearchCart
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("label")]
    public string Label { get; set; }

    [JsonPropertyName("cartTypes")]
    public string CartTypes { get; set; }

    [JsonPropertyName("pickTicketLines")]
    public List<HomeGeneralSearchPickTicketLine> PickTicketLines { get; set; }

    [JsonPropertyName("consolidationLines")]
    public List<HomeGeneralSearchConsolidationLine> ConsolidationLines { get; set; }

    [JsonPropertyName("poDetails")]
    public List<HomeGeneralSearchPoDetail> PoDetails { get; set; }

    public HomeGeneralSearchCart()
    {
        // Strings and lists start empty rather than null, so a serialized cart shows empty values
        // instead of nulls.
        Label = string.Empty;
        CartTypes = string.Empty;
        PickTicketLines = [];
        ConsolidationLines = [];
        PoDetails = [];
    }
}
