/*
 * Abstract allocation process that, on construction, excludes Hold, Reserve and Replenish location
 * types together as one combined flag value; callers may overwrite the whole set.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

public abstract class AllocationInventoryProcess : AllocationProcess
{
    public AllocationInventoryProcess() : base()
    {
        this.InventoryLocationTypeExclusions = InventoryLocationTypeExclusions.Hold |
            InventoryLocationTypeExclusions.Reserve | InventoryLocationTypeExclusions.Replenish;
    }

    public InventoryLocationTypeExclusions InventoryLocationTypeExclusions { get; set; }
}
