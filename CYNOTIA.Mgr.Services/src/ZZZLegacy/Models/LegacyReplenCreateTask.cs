/*
 * Carries the input for creating a replenishment task for an item: task type, needed quantity,
 * optional location and device, priority, group and who created it.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyReplenCreateTask
{
    /// <summary>
    /// Defaults Priority to 10, CreatedSource to Web and UpdatedBy to empty; Group stays null.
    /// </summary>
    public LegacyReplenCreateTask()
    {
        this.Priority = 10;
        this.CreatedSource = WorkQueueTaskCreatedSource.Web;
        this.UpdatedBy = String.Empty;
    }
    public Int32 ItemId { get; set; }
    public ReplenInventoryNeedCalculationType TaskType { get; set; }
    public Boolean ManuallySpecifiedNeededQuantity { get; set; }
    public Int32 NeededQuantity { get; set; }
    public Int32? LocationId { get; set; }
    public Int32? DeviceId { get; set; }
    public Int32 Priority { get; set; }
    public String Group { get; set; }
    public WorkQueueTaskCreatedSource CreatedSource { get; set; }
    public String UpdatedBy { get; set; }
}
