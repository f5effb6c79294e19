using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;

/// <summary>
/// Per-(world x mode) adapter feeding the tracker reconstruction pipeline.
/// One implementation per cell of the (World, Mode) matrix - warehouse has
/// Batch + Single, manufacturing has Pick + Pack, inventory_adjustments has Pick + Pack.
/// Sources are stateless; the orchestrator instantiates whichever subset
/// the caller asked for and folds the result sets through BurndownMerger.
/// </summary>
public interface IPickPackTrackerSource
{
    /// <summary>
    /// Mode and World together are this source's cell in the resolver's matrix; two sources sharing
    /// a cell would clash.
    /// </summary>
    PickPackTrackerMode Mode { get; }
    /// <summary>
    /// Must use the same TabletAppType values that IPickPackTrackerLaborSource.World uses.
    /// </summary>
    TabletAppType World { get; }

    /// <summary>
    /// Loads packs and pick events in the request window, normalizing them
    /// onto the tracker model. Failure modes match the entity-source search
    /// pattern: every error is an ErrorOr.Error, never an exception.
    /// </summary>
    Task<ErrorOr<TrackerFactSet>> LoadAsync(
        ReportPickPackTrackerFormData data,
        DateTime nowUtc,
        CancellationToken cancellationToken = default);
}
