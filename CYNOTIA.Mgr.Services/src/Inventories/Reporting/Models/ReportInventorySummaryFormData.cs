using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

/// <summary>
/// Filters and grouping of the inventory summary; blank text filters select everything.
/// </summary>
public class ReportInventorySummaryFormData
{
    [JsonPropertyName("itemNumber")]
    public string? ItemNumber { get; set; }

    [JsonPropertyName("itemDescription")]
    public string? ItemDescription { get; set; }

    /// <summary>
    /// Active items without stock are listed with a zero quantity.
    /// </summary>
    [JsonPropertyName("includeZero")]
    public bool IncludeZero { get; set; }

    [JsonPropertyName("byLocation")]
    public bool ByLocation { get; set; }

    [JsonPropertyName("byLot")]
    public bool ByLot { get; set; }
}
