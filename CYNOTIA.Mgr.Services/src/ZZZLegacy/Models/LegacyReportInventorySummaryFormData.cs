/*
 * Carries the inventory summary report's form fields, mapped to camel-case JSON names for
 * System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyReportInventorySummaryFormData
{
    /// <summary>
    /// ItemNumber and ItemDescription stay null until set or deserialized, since no constructor
    /// assigns them.
    /// </summary>
    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }
    
    [JsonPropertyName("itemDescription")]
    public string ItemDescription { get; set; }
    
    [JsonPropertyName("includeZero")]
    public bool IncludeZero { get; set; }
    
    [JsonPropertyName("byArea")]
    public bool ByArea { get; set; }
    
    [JsonPropertyName("byLot")]
    public bool ByLot { get; set; }
}
