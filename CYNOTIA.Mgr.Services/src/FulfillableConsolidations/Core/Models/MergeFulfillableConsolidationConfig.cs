/*
 * Two flags choosing whether a merge combines consolidation notes and line notes.
 */
namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

public class MergeFulfillableConsolidationConfig
{
    public bool CombineNotes { get; set; }
    public bool CombineLineNotes { get; set; }
}
