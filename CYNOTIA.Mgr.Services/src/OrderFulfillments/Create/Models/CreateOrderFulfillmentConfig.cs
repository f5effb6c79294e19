/*
 * Options for a create call; OnHold true starts the fulfillment OnHold, not Available.
 */
using  System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Create.Models;

public class CreateOrderFulfillmentConfig
{
    [JsonPropertyName("onHold")]
    public bool OnHold
    {
        get;
        init;
    }
}
