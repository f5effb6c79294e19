/*
 * Update input shape whose Notes ProcessUpdateAsync copies onto the fulfillment as given, null
 * included.
 */
using CYNOTIA.Mgr.Services.OrderFulfillments.Core.Models;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Update.Models;

public class UpdateOrderFulfillmentBase : AddOrUpdateOrderFulfillmentBase
{
    public string? Notes { get; set; }
}
