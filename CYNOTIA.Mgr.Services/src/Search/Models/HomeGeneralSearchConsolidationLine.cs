/*
 * JSON shape of one consolidation line in a home search result, with fixed camel-case property
 * names.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

/// <summary>
/// One consolidation line currently on a searched cart.
/// </summary>
public class HomeGeneralSearchConsolidationLine
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("consolidationId")]
    public Guid ConsolidationId { get; set; }

    [JsonPropertyName("lineNumber")]
    public int LineNumber { get; set; }

    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }

    [JsonPropertyName("orderNumber")]
    public string OrderNumber { get; set; }

    [JsonPropertyName("quantity")]
    public int Quantity { get; set; }

    /// <summary>
    /// Non-nullable and empty by default, unlike the nullable Cart of a pick ticket line.
    /// </summary>
    [JsonPropertyName("cart")]
    public string Cart { get; set; }

    public HomeGeneralSearchConsolidationLine()
    {
        // The strings start empty, so they serialize as "" unless a caller assigns null.
        ItemNumber = string.Empty;
        OrderNumber = string.Empty;
        Cart = string.Empty;
    }
}
