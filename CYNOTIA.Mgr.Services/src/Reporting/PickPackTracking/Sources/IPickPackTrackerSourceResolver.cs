using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;

/// <summary>
/// Maps (world, mode) -> concrete source. Resolves DI registrations via
/// IReadOnlyList&lt;IPickPackTrackerSource&gt; and indexes by matrix axes.
/// Unknown cells surface as an Error rather than throw, so the orchestrator
/// can return a structured failure to the UI.
/// </summary>
public interface IPickPackTrackerSourceResolver
{
    /// <summary>
    /// Returns an Error, not an exception, for a (world, mode) pair with no registered source.
    /// </summary>
    ErrorOr<IPickPackTrackerSource> Resolve(TabletAppType world, PickPackTrackerMode mode);
    /// <summary>
    /// A world can have tracker sources and still no labor adapter, so this can fail on its own.
    /// </summary>
    ErrorOr<IPickPackTrackerLaborSource> ResolveLabor(TabletAppType world);
    /// <summary>
    /// Should agree with Resolve: every mode listed here is expected to resolve for that world.
    /// </summary>
    IReadOnlyCollection<PickPackTrackerMode> AvailableModes(TabletAppType world);
}
