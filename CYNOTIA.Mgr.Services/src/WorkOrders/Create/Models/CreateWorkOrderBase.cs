/*
 * Base for both create requests; it adds an order number initialized to an empty string rather
 * than null.
 */
using CYNOTIA.Mgr.Services.WorkOrders.Core.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Create.Models;

public class CreateWorkOrderBase : AddOrUpdateWorkOrderBase
{
    public CreateWorkOrderBase()
    {
        OrderNumber = string.Empty;
    }

    public string OrderNumber { get; set; }
}
