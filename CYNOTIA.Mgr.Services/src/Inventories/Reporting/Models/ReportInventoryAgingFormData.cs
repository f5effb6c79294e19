using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

/// <summary>
/// Grain, date basis and age buckets of the aging report.
/// </summary>
public class ReportInventoryAgingFormData
{
    [JsonPropertyName("grain")]
    public InventoryAgingGrain Grain { get; set; }

    [JsonPropertyName("dateType")]
    public InventoryAgingDateType DateType { get; set; }

    /// <summary>
    /// The day ages are measured to; null means now.
    /// </summary>
    [JsonPropertyName("asOfDate")]
    public DateTime? AsOfDate { get; set; }

    [JsonPropertyName("itemNumber")]
    public string? ItemNumber { get; set; }

    /// <summary>
    /// Upper bounds in days of each bucket but the last, which holds everything older.
    /// </summary>
    [JsonPropertyName("bucketDays")]
    public List<int> BucketDays { get; set; } = [30, 60, 90];
}
