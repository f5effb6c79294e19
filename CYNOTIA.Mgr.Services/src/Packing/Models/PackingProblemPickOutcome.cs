using ErrorOr;
namespace CYNOTIA.Mgr.Services.Packing.Models;

/// <summary>
/// Result of a single problem pick process (shorted, lot/serial mismatch, etc.) from a mobile packing workflow.
/// </summary>
public class PackingProblemPickOutcome()
{
    /// <summary>
    /// EntryId ties this outcome to the request entry that produced it, so the caller can match
    /// results to input one by one.
    /// </summary>
    public Guid EntryId { get; set; }
    
    public Guid ConsolidationLineId { get; set; }
    
    /// <summary>
    /// Errors is empty when Success is true.
    /// </summary>
    public bool Success { get; set; }
    
    public List<Error> Errors { get; set; } = [];
}
