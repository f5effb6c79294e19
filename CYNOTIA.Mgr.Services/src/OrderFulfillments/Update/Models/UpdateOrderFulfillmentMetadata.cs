/*
 * Holds the fulfillment id, order id and current time, each of which must be set when the object
 * is initialised.
 */
namespace CYNOTIA.Mgr.Services.OrderFulfillments.Update.Models;

public class UpdateOrderFulfillmentMetadata
{
    public required Guid OrderFulfillmentId { get; set; }
    public required Guid OrderId { get; set; }
    public required DateTime Now { get; set; }
}
