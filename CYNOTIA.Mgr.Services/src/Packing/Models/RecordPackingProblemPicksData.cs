/*
 * Batch problem-pick request for one consolidation; a single reason code and note apply to every
 * entry in Entries.
 */
namespace CYNOTIA.Mgr.Services.Packing.Models;

public class RecordPackingProblemPicksData
{
    /// <summary>
    /// Notes and Entries start non-null, so an empty request holds zero entries.
    /// </summary>
    public RecordPackingProblemPicksData()
    {
        Notes = string.Empty;
        Entries = [];
    }

    public Guid ConsolidationId { get; set; }
    public int ReasonCodeId { get; set; }
    public string? Notes { get; set; }
    public List<RecordPackingProblemPickEntry> Entries { get; set; }
}
