/*
 * Names a packing setup and links it to the fulfillable order processes and fulfillable
 * consolidations that use it. SinglePackagePerFulfillment is stored as a flag, and the constructor
 * gives both link lists an empty collection.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PackingProcess : UniqueKeyedBaseEntity
{
    public PackingProcess()
    {
        Name = string.Empty;
        AssociatedOrderProcesses = new List<FulfillableOrderProcess>();
        AssociatedFulfillableConsolidations = new List<FulfillableConsolidation>();
    }

    public string Name { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// This flag is stored here only. Any check that a fulfillment holds just one package must
    /// happen in the code that reads it.
    /// </summary>
    public bool SinglePackagePerFulfillment { get; set; }

    public List<FulfillableOrderProcess> AssociatedOrderProcesses { get; set; }

    public List<FulfillableConsolidation> AssociatedFulfillableConsolidations { get; set; }
}
