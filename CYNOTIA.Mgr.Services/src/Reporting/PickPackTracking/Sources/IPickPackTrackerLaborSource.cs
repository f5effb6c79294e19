using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;

/// <summary>
/// Per-world raw labor adapter. Pairs with <see cref="IPickPackTrackerSource"/>
/// — the tracker source emits HOW events, this adapter emits WHO events, and
/// <see cref="TrackerFactSet.ActorsRequested"/> tells the merger whether to
/// fold one into the other.
///
/// Implementations are idempotent on world (warehouse reuses SO period labor;
/// manufacturing / inventory_adjustments implement WO / IA actor-period factory).
/// Per-event actor identity is recovered inside the adapter — most sources can
/// track the LATEST actor in the period since labor rows are period-unique
/// already, but multi-device-per-period edge cases need the per-event claim
/// reconstruction in <c>LaborClaimFactStream</c>.
/// </summary>
public interface IPickPackTrackerLaborSource
{
    /// <summary>
    /// The resolver uses this to index the adapter, so there should be at most one registration per
    /// world.
    /// </summary>
    TabletAppType World { get; }

    /// <summary>
    /// Returns labor facts whose (cart, user, device) period overlaps with at
    /// least one stream emitted by the world's other sources for the same
    /// caller request. Implementations match on a coarse time window (caller's
    /// [fromUtc, toUtc] FIXES the outside the actual stream coverage); the
    /// tracker's nearest-preceding actor lookup further bounds correctness.
    /// </summary>
    Task<ErrorOr<List<TrackerLaborFact>>> GetLaborAsync(
        ReportPickPackTrackerFormData data,
        DateTime fromUtc,
        DateTime toUtc,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Per-(user, device) item / unit / minute totals for the Labor report's
    /// `Throughput` mode. The adapter walks its underlying detail tables
    /// (pick_ticket / replenishment / put-away) directly because the
    /// TrackerFactSet doesn't carry per-item data — adding it would bloat
    /// every consumer of every other report's source.
    /// </summary>
    Task<ErrorOr<List<TrackerThroughputFact>>> GetThroughputAsync(
        ReportPickPackTrackerFormData data,
        DateTime fromUtc,
        DateTime toUtc,
        CancellationToken cancellationToken = default);
}
