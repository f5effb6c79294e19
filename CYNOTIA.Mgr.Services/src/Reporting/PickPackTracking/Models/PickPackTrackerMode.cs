namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

/// <summary>
/// Cross-cutting grouping axis for tracker metrics. "Mode" used instead of
/// "BucketKind" so the same enum doubles as the user-selectable mode on the
/// Labor report (raw labor / throughput summary vs. full pick/pack timeline)
/// and as the per-reconstruction filter on the cross-world tracker.
/// </summary>
public enum PickPackTrackerMode
{
    /// <summary>
    /// Adding a member needs a matching IPickPackTrackerSource, or Resolve returns an Error for
    /// that cell.
    /// </summary>
    SinglePick,
    BatchPick,
    Packing,
}
