/*
 * Request model for one facility entry in a routing process's priority list, bound from camelCase
 * JSON names. Its facility id must be unique within that list.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutingProcesses.Models;

public class AddOrUpdateFulfillmentRoutingFacilityPriority
{
    [JsonPropertyName("facilityId")]
    public Guid FacilityId { get; set; }

    [JsonPropertyName("priority")]
    public int Priority { get; set; }

    [JsonPropertyName("role")]
    public FacilityRoleInFulfillmentRoutingProcess Role { get; set; }
}
