/*
 * Carries totals of available, priority and recount cycle-count tasks.
 */
namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

public class AvailableCycleCountTaskInfo
{
    public int TotalAvailableTasks { get; set; }
    public int TotalPriorityTasks { get; set; }
    public int TotalRecountTasks { get; set; }
}
