/*
 * Collects the conflicts from applying a cycle count, starting from an empty list.
 */
namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

public class CycleCountApplyResult
{
    public List<CycleCountConflict> Conflicts { get; set; } = new();
}
