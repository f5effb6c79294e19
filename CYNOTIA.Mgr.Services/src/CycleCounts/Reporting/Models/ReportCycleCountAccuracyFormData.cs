/*
 * Carries the filters posted from the accuracy report form under camelCase JSON names: an optional
 * date range, an inactive flag and optional category and zone lists.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.CycleCounts.Reporting.Models;

public class ReportCycleCountAccuracyFormData
{
    [JsonPropertyName("startDate")]
    public DateTime? StartDate { get; set; }

    [JsonPropertyName("endDate")]
    public DateTime? EndDate { get; set; }

    [JsonPropertyName("includeInactive")]
    public bool IncludeInactive { get; set; }

    [JsonPropertyName("itemCategories")]
    public List<string>? ItemCategories { get; set; }

    [JsonPropertyName("zoneCategories")]
    public List<string>? ZoneCategories { get; set; }

    [JsonPropertyName("zones")]
    public List<string>? Zones { get; set; }

    /// <summary>
    /// Because System.Text.Json leaves a property alone when the JSON omits it, a missing flag
    /// stays true.
    /// </summary>
    [JsonPropertyName("adjustmentsOnly")]
    public bool AdjustmentsOnly { get; set; } = true;
}
