/*
 * Planner options read from JSON under fixed camelCase keys: two enum choices, pick and backstock
 * zone id lists, a date range and a result size.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class GetPlannerTaskOptions
{
    /// <summary>
    /// The zone lists stay empty, not null, when the JSON omits them, but an explicit null in the
    /// payload replaces them. Omitted dates and size fall back to DateTime.MinValue and 0.
    /// </summary>
    public GetPlannerTaskOptions()
    {
        PickZoneIds = [];
        BackstockZoneIds = [];
    }

	// --------------------------------
	// request params
	// --------------------------------

	[JsonPropertyName("needCalc")]
	public ReplenInventoryNeedCalculationType NeedCalc { get; set; }

	[JsonPropertyName("depleteStrategy")]
	public ReplenBackstockDepletionStrategy DepleteStrategy { get; set; }

	[JsonPropertyName("pickZoneIds")]
    public IEnumerable<int> PickZoneIds { get; set; }

    [JsonPropertyName("backstockZoneIds")]
    public IEnumerable<int> BackstockZoneIds { get; set; }

    [JsonPropertyName("startDate")]
    public DateTime StartDate { get; set; }

    [JsonPropertyName("endDate")]
    public DateTime EndDate { get; set; }

	[JsonPropertyName("resultSize")]
	public int ResultSize { get; set; }
}
