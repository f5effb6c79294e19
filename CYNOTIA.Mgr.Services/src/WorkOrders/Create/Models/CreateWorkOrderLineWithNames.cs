/*
 * A create-request line that identifies its item by its number text, which starts empty rather
 * than null.
 */
using CYNOTIA.Mgr.Services.WorkOrders.Core.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Create.Models;

public class CreateWorkOrderLineWithNames : AddOrUpdateWorkOrderLineBase
{
    public CreateWorkOrderLineWithNames()
    {
        ItemNumber = string.Empty;
    }

    public string ItemNumber { get; set; }
}
