/*
 * Request body shared by process create and update, with JSON property names fixed by attributes.
 * Update reads the target id from it, while create ignores it.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutingProcesses.Models;

public class AddOrUpdateFulfillmentRoutingProcess
{
    /// <summary>
    /// Defaults keep Name and FacilityPriorities non-null when the JSON omits them. An absent name
    /// then reaches the blank-name check, and an absent list counts as zero priorities.
    /// </summary>
    public AddOrUpdateFulfillmentRoutingProcess()
    {
        Name = string.Empty;
        FacilityPriorities = new List<AddOrUpdateFulfillmentRoutingFacilityPriority>();
    }

    [JsonPropertyName("id")]
    public Guid? Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("routingMode")]
    public FulfillmentRoutingMode RoutingMode { get; set; }

    [JsonPropertyName("allowOrderSplitting")]
    public bool AllowOrderSplitting { get; set; }

    [JsonPropertyName("allowLineSplitting")]
    public bool AllowLineSplitting { get; set; }

    /// <summary>
    /// Accepted only from 0 to 1 inclusive, for example 0.75.
    /// </summary>
    [JsonPropertyName("minimumFacilityFillRate")]
    public decimal MinimumFacilityFillRate { get; set; }

    [JsonPropertyName("preferCompleteFulfillment")]
    public bool PreferCompleteFulfillment { get; set; }

    [JsonPropertyName("autoRerouteOnShort")]
    public bool AutoRerouteOnShort { get; set; }

    [JsonPropertyName("consolidationFacilityId")]
    public Guid? ConsolidationFacilityId { get; set; }

    [JsonPropertyName("shortReroutingProcessId")]
    public Guid? ShortReroutingProcessId { get; set; }

    /// <summary>
    /// Required, and checked against stored strategies on both create and update.
    /// </summary>
    [JsonPropertyName("facilitySelectionStrategyId")]
    public Guid FacilitySelectionStrategyId { get; set; }

    [JsonPropertyName("facilityPriorities")]
    public List<AddOrUpdateFulfillmentRoutingFacilityPriority> FacilityPriorities { get; set; }
}
