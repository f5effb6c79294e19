/*
 * Input for creating one replenishment task: item, calculation type, needed quantity plus a flag
 * marking it as manually given, optional location, device and group, priority, creation source and
 * the updating user.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class ReplenCreateTask
{
    /// <summary>
    /// Priority defaults to 10 and the source to Web unless the caller overrides them. UpdatedBy
    /// starts empty, not null.
    /// </summary>
    public ReplenCreateTask()
    {
        Priority = 10;
        CreatedSource = WorkQueueTaskCreatedSource.Web;
        UpdatedBy = string.Empty;
    }

	public int ItemId { get; set; }

    public ReplenInventoryNeedCalculationType TaskType { get; set; }

    public bool ManuallySpecifiedNeededQuantity { get; set; }

    public int NeededQuantity { get; set; }

    public int? LocationId { get; set; }

    public int? DeviceId { get; set; }

    public int Priority { get; set; }

    public string? Group { get; set; } = null;

    public WorkQueueTaskCreatedSource CreatedSource { get; set; }

    public string UpdatedBy { get; set; }
}
