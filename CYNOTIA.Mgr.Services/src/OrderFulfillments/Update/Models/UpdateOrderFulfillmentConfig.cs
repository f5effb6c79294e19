/*
 * Init-only flags bound from JSON under camel-case names, passed to both UpdateAsync overloads
 * with the update data.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Update.Models;

public class UpdateOrderFulfillmentConfig
{
    [JsonPropertyName("holdFulfillmentOnCreate")]
    public bool HoldFulfillmentOnCreate { get; init; }

    [JsonPropertyName("replaceLines")]
    public bool ReplaceLines { get; init; }
}
