/*
 * Options for a planner query, bound by System.Text.Json under fixed camelCase names: two enum
 * strategies, area and zone id filters for pick and backstock, a date range and a result size.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyGetPlannerTaskOptions
{
    /// <summary>
    /// The four id filters start as empty lists, so a JSON payload that omits them leaves an empty
    /// sequence rather than null; an explicit null in the JSON still replaces it.
    /// </summary>
    public LegacyGetPlannerTaskOptions()
    {
        PickAreaIds = new List<int>();
        BackstockAreaIds = new List<int>();
        PickZoneIds = new List<int>();
        BackstockZoneIds = new List<int>();
    }

    /// <summary>
    /// Each JsonPropertyName pins the wire name, so renaming a property or changing the serializer
    /// naming policy leaves the JSON contract unchanged.
    /// </summary>
    [JsonPropertyName("needCalc")]
    public ReplenInventoryNeedCalculationType NeedCalc { get; set; }
    [JsonPropertyName("depleteStrategy")]
    public ReplenBackstockDepletionStrategy DepleteStrategy { get; set; }
    [JsonPropertyName("pickAreaIds")]
    public IEnumerable<int> PickAreaIds { get; set; }
    [JsonPropertyName("backstockAreaIds")]
    public IEnumerable<int> BackstockAreaIds { get; set; }
    [JsonPropertyName("pickZoneIds")]
    public IEnumerable<int> PickZoneIds { get; set; }
    [JsonPropertyName("backstockZoneIds")]
    public IEnumerable<int> BackstockZoneIds { get; set; }
    /// <summary>
    /// When omitted, StartDate and EndDate keep DateTime.MinValue, and nothing here requires
    /// StartDate to precede EndDate.
    /// </summary>
    [JsonPropertyName("startDate")]
    public DateTime StartDate { get; set; }
    [JsonPropertyName("endDate")]
    public DateTime EndDate { get; set; }
    [JsonPropertyName("resultSize")]
    public int ResultSize { get; set; }
}
