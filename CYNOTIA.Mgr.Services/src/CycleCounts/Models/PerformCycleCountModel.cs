/*
 * Submits a count for one location, optionally tied to a task and an item, with per-item counts in
 * a list that starts empty.
 */
namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

public class PerformCycleCountModel
{
    public int? TaskId { get; set; }
    public int LocationId { get; set; }
    public int? ItemId { get; set; }
    public List<CycleCountItemCount> Counts { get; set; }

    public PerformCycleCountModel()
    {
        Counts = new List<CycleCountItemCount>();
    }
}
