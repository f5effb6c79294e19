/*
 * Create request that names the consolidation by pick ticket number, resolved to an id first.
 */
namespace CYNOTIA.Mgr.Services.OrderFulfillments.Create.Models;

public class CreateOrderFulfillmentWithNames : CreateOrderFulfillmentBase
{
    public string PickTicketConsolidationNumber
    {
        get; set;
    }
}
