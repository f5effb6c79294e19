/*
 * A work queue task that asks for an item to be replenished. Its type defaults to Replenishment,
 * its need calculation to Zone and its backstock depletion to MinQuantity.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ReplenishmentTask : WorkQueueTask
{
    public ReplenishmentTask()
    {
        Type = WorkQueueTaskType.Replenishment;
        InventoryNeedCalculationType = ReplenInventoryNeedCalculationType.Zone;
        BackstockDepletionStrategy = ReplenBackstockDepletionStrategy.MinQuantity;
    }
    
    public bool ManuallySpecifiedNeedQuantity { get; set; }
    public int NeededQuantity { get; set; }
    public ReplenInventoryNeedCalculationType InventoryNeedCalculationType { get; set; }
    public ReplenBackstockDepletionStrategy BackstockDepletionStrategy { get; set; }

    // Nullable because a specific location is optional on the task.
    public int? LocationId { get; set; }
    public Location? Location { get; set; }

    public int ItemMasterId { get; set; }
    /// <summary>
    /// Marked required, so every object initializer must set ItemMaster or the code will not
    /// compile; ItemMasterId itself is not required.
    /// </summary>
    public required ItemMaster ItemMaster { get; set; }
}
