using ErrorOr;
namespace CYNOTIA.Mgr.Services.Packing.Models;

/// <summary>
/// Result of a batched problem pick process from a mobile packing workflow.
/// </summary>
public class PackingProblemPicksBatchResult
{
    /// <summary>
    /// Outcomes starts empty, so a batch with no entries returns an empty list rather than null.
    /// </summary>
    public PackingProblemPicksBatchResult()
    {
        Outcomes = [];
    }
    
    /// <summary>
    /// Holds for the whole consolidation after the batch, not for any single outcome.
    /// </summary>
    public bool IsPackedComplete { get; set; }
    
    public List<PackingProblemPickOutcome> Outcomes { get; set; } 
}
