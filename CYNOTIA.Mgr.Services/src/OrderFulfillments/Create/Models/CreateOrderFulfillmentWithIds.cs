/*
 * Create request that names the target consolidation by its Guid; Guid.Empty is rejected.
 */
namespace CYNOTIA.Mgr.Services.OrderFulfillments.Create.Models;

public class CreateOrderFulfillmentWithIds : CreateOrderFulfillmentBase
{
    public Guid FulfillableConsolidationId
    {
        get; set;
    }
}
