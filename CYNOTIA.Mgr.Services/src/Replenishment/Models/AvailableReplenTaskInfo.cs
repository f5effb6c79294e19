/*
 * Holds three integer task counts, each 0 until it is set.
 */
namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class AvailableReplenTaskInfo
{
    public int TotalAvailableTasks { get; set; }

    public int TotalPriorityTasks { get; set; }

    public int TotalLocationAssignedTasks { get; set; }
}
