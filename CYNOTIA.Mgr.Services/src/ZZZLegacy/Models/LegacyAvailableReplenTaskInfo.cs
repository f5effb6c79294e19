/*
 * Three counts that summarise replenishment tasks: the total available, the priority ones and
 * those assigned to a location.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyAvailableReplenTaskInfo
{
    public int TotalAvailableTasks { get; set; }

    public int TotalPriorityTasks { get; set; }

    public int TotalLocationAssignedTasks { get; set; }
}
