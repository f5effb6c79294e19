/*
 * A create request that names process, client, facility and production run by text instead of
 * keys; these strings start as null.
 */
using CYNOTIA.Mgr.Services.WorkOrders.Core.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Create.Models;

public class CreateWorkOrderWithNames : CreateWorkOrderBase
{
    public CreateWorkOrderWithNames()
    {
        // The line list starts empty, unlike the name strings.
        OrderLines = [];
    }

    public string OrderProcess { get; set; }
    public string Client { get; set; }
    public string Facility { get; set; }
    public string ProductionRunNumber { get; set; }

    public IReadOnlyList<CreateWorkOrderLineWithNames> OrderLines { get; set; }
}
