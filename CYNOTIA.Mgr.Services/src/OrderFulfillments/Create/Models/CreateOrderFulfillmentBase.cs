/*
 * Common base for both create request shapes; it adds nothing to the add-or-update model.
 */
using CYNOTIA.Mgr.Services.OrderFulfillments.Core.Models;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Create.Models;

public abstract class CreateOrderFulfillmentBase : AddOrUpdateOrderFulfillmentBase
{
}
