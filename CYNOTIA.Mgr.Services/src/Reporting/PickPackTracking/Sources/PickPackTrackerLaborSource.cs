/*
 * Turns the recorded picks and packs into labor and throughput facts for the fulfillment world.
 * LoadEventsAsync runs two filtered, untracked queries, one over picks and one over packs, and
 * projects both into the same private LaborEvent shape. GetLaborAsync and GetThroughputAsync each
 * call it afresh and then only group and sort the combined list in memory. Both reports therefore
 * apply the same window and the same facility and zone filters, and nothing is kept between calls.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;

/// <summary>
/// Labor of the fulfillment world read off the recorded picks and packs: who stamped them, on which
/// device, how many units and when.
/// </summary>
public class PickPackTrackerLaborSource : IPickPackTrackerLaborSource
{
    private const string PickStage = "Pick";
    private const string PackStage = "Pack";

    private readonly ManagerContext _db;

    public PickPackTrackerLaborSource(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// The resolver matches labor sources by this value, so this is how the class is found for the
    /// fulfillment world.
    /// </summary>
    public TabletAppType World => TabletAppType.CynotiaFulfillment;

    /// <summary>
    /// One fact per (user, device, stage) with events in [fromUtc, toUtc].
    /// </summary>
    public async Task<ErrorOr<List<TrackerLaborFact>>> GetLaborAsync(
        ReportPickPackTrackerFormData data,
        DateTime fromUtc,
        DateTime toUtc,
        CancellationToken cancellationToken = default)
    {
        var events = await LoadEventsAsync(data, fromUtc, toUtc, cancellationToken).ConfigureAwait(false);

        // Grouping on the raw user name puts every event without a user into one group per device
        // and stage, and that group is then labelled with the unattributed user label. For
        // example, three picks by one user on one tablet of 2, 5 and 1 units give Events 3, Units
        // 8, and the earliest and latest of their times. Facts sort by user ignoring case, then by
        // stage, so a user's Pack fact comes before the Pick fact.
        return events
            .GroupBy(e => (e.User, e.Device, e.Stage))
            .Select(g => new TrackerLaborFact
            {
                User = g.Key.User ?? TrackerFactRules.UnattributedUserLabel,
                Device = g.Key.Device,
                Scope = g.Key.Stage,
                Events = g.Count(),
                Units = g.Sum(e => e.Units),
                FirstActivityUtc = g.Min(e => e.AtUtc),
                LastActivityUtc = g.Max(e => e.AtUtc),
            })
            .OrderBy(f => f.User, StringComparer.OrdinalIgnoreCase)
            .ThenBy(f => f.Scope)
            .ToList();
    }

    /// <summary>
    /// Units per (stage, UTC hour, device) with events in [fromUtc, toUtc].
    /// </summary>
    public async Task<ErrorOr<List<TrackerThroughputFact>>> GetThroughputAsync(
        ReportPickPackTrackerFormData data,
        DateTime fromUtc,
        DateTime toUtc,
        CancellationToken cancellationToken = default)
    {
        var events = await LoadEventsAsync(data, fromUtc, toUtc, cancellationToken).ConfigureAwait(false);

        // The hour key keeps the date and hour of AtUtc and drops the rest, so an event at
        // 14:37:12 falls in the 14:00:00 bucket, marked as UTC. Device is part of the key, so one
        // hour and stage yield one fact per device, and events with a null device form their own
        // station.
        return events
            .GroupBy(e => (e.Stage, Hour: new DateTime(e.AtUtc.Year, e.AtUtc.Month, e.AtUtc.Day, e.AtUtc.Hour, 0, 0, DateTimeKind.Utc), e.Device))
            .Select(g => new TrackerThroughputFact
            {
                Stage = g.Key.Stage,
                HourUtc = g.Key.Hour,
                Units = g.Sum(e => e.Units),
                Station = g.Key.Device,
            })
            .OrderBy(f => f.HourUtc)
            .ThenBy(f => f.Stage)
            .ToList();
    }

    /// <summary>
    /// The picks and packs stamped in the window; an empty facility or zone selection means all.
    /// A pick is placed by its ticket's facility and its line's pick location; a pack by its
    /// consolidation's facility and the pick location of the line it was picked on.
    /// </summary>
    private async Task<List<LaborEvent>> LoadEventsAsync(
        ReportPickPackTrackerFormData data,
        DateTime fromUtc,
        DateTime toUtc,
        CancellationToken cancellationToken)
    {
        // A null selection is treated as empty, so it also means all.
        var facilityIds = data.FacilityIds ?? [];
        var zoneIds = data.ZoneIds ?? [];

        // Both bounds are inclusive, so an event stamped exactly at toUtc is counted.
        var picks = _db.Picks.AsNoTracking()
            .Where(p => p.CreatedDateTime >= fromUtc && p.CreatedDateTime <= toUtc);
        // When facilities are selected, a pick whose ticket has no facility is left out. The zone
        // filter below likewise drops lines whose pick location has no zone.
        if (facilityIds.Count > 0)
            picks = picks.Where(p => p.PickTicketLine.PickTicket!.FacilityId != null
                && facilityIds.Contains(p.PickTicketLine.PickTicket.FacilityId.Value));
        if (zoneIds.Count > 0)
            picks = picks.Where(p => p.PickTicketLine.PickLocation!.ZoneId != null
                && zoneIds.Contains(p.PickTicketLine.PickLocation.ZoneId.Value));

        var packs = _db.Packs.AsNoTracking()
            .Where(p => p.CreatedDateTime >= fromUtc && p.CreatedDateTime <= toUtc);
        if (facilityIds.Count > 0)
            packs = packs.Where(p => p.FulfillableConsolidationLine.Consolidation.FacilityId != null
                && facilityIds.Contains(p.FulfillableConsolidationLine.Consolidation.FacilityId.Value));
        if (zoneIds.Count > 0)
            packs = packs.Where(p => p.FulfillableConsolidationLine.PickTicketLine.PickLocation!.ZoneId != null
                && zoneIds.Contains(p.FulfillableConsolidationLine.PickTicketLine.PickLocation.ZoneId.Value));

        // The two queries are awaited one after the other because the context runs one query at a
        // time. The projection happens in the query, and a missing user or device comes through as
        // null.
        var pickEvents = await picks
            .Select(p => new LaborEvent
            {
                Stage = PickStage,
                User = p.User != null ? p.User.UserName : null,
                Device = p.Device != null ? p.Device.Name : null,
                Units = p.Quantity,
                AtUtc = p.CreatedDateTime,
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        var packEvents = await packs
            .Select(p => new LaborEvent
            {
                Stage = PackStage,
                User = p.User != null ? p.User.UserName : null,
                Device = p.Device != null ? p.Device.Name : null,
                Units = p.Quantity,
                AtUtc = p.CreatedDateTime,
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // Pick events come first, then pack events. Both callers regroup the list, so this order
        // does not reach the facts.
        return [.. pickEvents, .. packEvents];
    }

    private sealed class LaborEvent
    {
        public string Stage { get; set; } = string.Empty;
        public string? User { get; set; }
        public string? Device { get; set; }
        public int Units { get; set; }
        public DateTime AtUtc { get; set; }
    }
}
