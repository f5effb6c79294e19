/*
 * Adds no members to UpdateOrderFulfillmentBase and only gives that shape a separate type name.
 */
namespace CYNOTIA.Mgr.Services.OrderFulfillments.Update.Models;

public class UpdateOrderFulfillmentWithIds : UpdateOrderFulfillmentBase;
