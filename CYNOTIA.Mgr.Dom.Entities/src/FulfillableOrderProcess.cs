using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class FulfillableOrderProcess : OrderProcess
{
    public FulfillableOrderProcess()
    {
        // Tags the base process as the fulfillable kind.
        Type = OrderProcessType.Fulfillable;
        PackingProcess = null;
    }

    /// <summary>
    /// Non-nullable, so every fulfillable order process must be linked to a packing process before
    /// it is saved.
    /// </summary>
    public Guid PackingProcessId { get; set; }
    public PackingProcess PackingProcess { get; set; }

    /// <summary>
    /// When set, a fulfillable consolidation of an order under this process can only be updated with
    /// a facility.
    /// </summary>
    public bool RequireFacilityForFulfillableConsolidation { get; set; }
}
