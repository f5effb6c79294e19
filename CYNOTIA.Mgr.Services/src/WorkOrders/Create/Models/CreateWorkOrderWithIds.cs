/*
 * A create request that references process, client, facility and production run by key; each key
 * is nullable, so any of them may be omitted.
 */
using CYNOTIA.Mgr.Services.WorkOrders.Core.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Create.Models;

public class CreateWorkOrderWithIds : CreateWorkOrderBase
{
    public CreateWorkOrderWithIds()
    {
        // Starts empty so callers can enumerate lines without a null check.
        OrderLines = [];
    }

    public Guid? OrderProcessId { get; set; }
    public int? ClientId { get; set; }
    public Guid? FacilityId { get; set; }
    public Guid? ProductionRunId { get; set; }

    public IReadOnlyList<CreateWorkOrderLineWithIds> OrderLines { get; set; }
}
