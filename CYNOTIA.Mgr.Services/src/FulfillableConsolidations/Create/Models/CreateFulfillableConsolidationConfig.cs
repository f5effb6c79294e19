/*
 * Holds one create option read from JSON; the initializer leaves it true when the property is
 * absent.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;

public class CreateFulfillableConsolidationConfig
{
    [JsonPropertyName("inheritPackingProcessFromParentOrderProcess")]
    public bool
    InheritPackingProcessFromParentOrderProcess
    { get; init; } = true;
}
