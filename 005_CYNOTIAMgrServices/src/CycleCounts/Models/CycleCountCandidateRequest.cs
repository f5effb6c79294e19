namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

/// <summary>
/// A request to create cycle count tasks on a work queue for candidate locations.
/// </summary>
public class CycleCountCandidateRequest
{
    public Guid CycleCountRequestId { get; set; }
    public int WorkQueueId { get; set; }
    public DateTime ActiveDateTimeStart { get; set; }
    public int MaxCountTasksToCreate { get; set; }
    public bool WorkQueueTasksShouldBeAdded { get; set; }
}
