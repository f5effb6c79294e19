using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking;

/// <summary>
/// Orchestrator for the Pick/Pack Tracker report. Dispatches to a world + mode
/// source (via <see cref="Sources.IPickPackTrackerSourceResolver"/>) and folds
/// the result into a <see cref="PickPackTrackerReport"/> view model.
/// </summary>
public interface IPickPackTrackerService
{
    /// <summary>
    /// world picks the source family, and hasLaborClaim is passed through so the report can fold in
    /// labor actors.
    /// </summary>
    Task<ErrorOr<PickPackTrackerReport>> GetPickPackTrackerAsync(
        ReportPickPackTrackerFormData data,
        TabletAppType world,
        bool hasLaborClaim,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Modes the deployment actually has data paths for. The favorites UI
    /// intersects this with the curated composition list before offering
    /// new options.
    /// </summary>
    IReadOnlyCollection<PickPackTrackerMode> AvailableModes(TabletAppType world);
}
