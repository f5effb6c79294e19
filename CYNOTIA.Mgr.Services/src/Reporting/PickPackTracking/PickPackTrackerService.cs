/*
 * Builds the pick/pack tracker report from one source chosen by world and mode. The source's facts
 * are loaded, labor facts for a trailing window are appended when the caller holds the labor
 * claim, and the static Compose turns everything into page rows, splits, labor rows, an hourly
 * throughput chart and KPI tiles in the tenant's time zone. A single UTC instant is captured per
 * request and drives loading, the labor window, idle and stale math, and the generated timestamp.
 * Any error from the resolver, the source or the labor load is returned as-is and ends the
 * request.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.Models;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking;

/// <summary>
/// Loads the facts of the (world, mode) source, folds in the world's labor when the caller holds
/// the labor claim, and composes the report in the tenant's time zone.
/// </summary>
public class PickPackTrackerService : IPickPackTrackerService
{
    /// <summary>Rows per page when the request asks for none.</summary>
    private const int DefaultTake = 250;

    private readonly ManagerContext _db;
    private readonly IPickPackTrackerSourceResolver _resolver;

    public PickPackTrackerService(ManagerContext db, IPickPackTrackerSourceResolver resolver)
    {
        _db = db;
        _resolver = resolver;
    }

    public IReadOnlyCollection<PickPackTrackerMode> AvailableModes(TabletAppType world) => _resolver.AvailableModes(world);

    public async Task<ErrorOr<PickPackTrackerReport>> GetPickPackTrackerAsync(
        ReportPickPackTrackerFormData data,
        TabletAppType world,
        bool hasLaborClaim,
        CancellationToken cancellationToken = default)
    {
        // The resolver picks the source for this world and mode; an unknown pair returns its
        // errors before anything is loaded.
        var source = _resolver.Resolve(world, data.Mode);
        if (source.IsError)
            return source.Errors;

        // Captured once so the loaded facts, the labor window, idle minutes and GeneratedLocal all
        // refer to the same instant.
        var nowUtc = DateTime.UtcNow;
        var loaded = await source.Value.LoadAsync(data, nowUtc, cancellationToken).ConfigureAwait(false);
        if (loaded.IsError)
            return loaded.Errors;
        var facts = loaded.Value;

        // A world without a labor adapter still gets its report, only without labor rows.
        if (hasLaborClaim && _resolver.ResolveLabor(world) is { IsError: false } labor)
        {
            // The labor window ends at nowUtc. For example, LaborWindowHours = 8 at 14:00 UTC
            // covers 06:00 to 14:00 UTC.
            var fromUtc = nowUtc.AddHours(-data.LaborWindowHours);
            var laborFacts = await labor.Value.GetLaborAsync(data, fromUtc, nowUtc, cancellationToken).ConfigureAwait(false);
            // A world with no labor adapter still gets a report, but a labor adapter that fails
            // fails the whole report.
            if (laborFacts.IsError)
                return laborFacts.Errors;

            // The source's throughput already counts the finished units; the labor source adds only who worked.
            facts.Labor.AddRange(laborFacts.Value);
        }

        var zone = await ReportClock.ResolveTenantZoneAsync(_db).ConfigureAwait(false);
        return Compose(data, facts, nowUtc, zone);
    }

    private static PickPackTrackerReport Compose(ReportPickPackTrackerFormData data, TrackerFactSet facts, DateTime nowUtc, TimeZoneInfo zone)
    {
        // The kind is re-tagged as Utc before conversion, so every stored value is read as UTC
        // whatever kind it carries; null stays null.
        DateTime? Local(DateTime? utc) => utc is { } u ? TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(u, DateTimeKind.Utc), zone) : null;

        // All rows are built before paging, so TotalRowCount and the totals below cover the full
        // set, not one page.
        var rows = facts.Work.Select(w => ToRow(w, data.StaleMinutes, nowUtc, Local)).ToList();
        // A Take of zero or less falls back to 250 rows.
        var take = data.Take <= 0 ? DefaultTake : data.Take;

        // Summed over every work fact, not just the shown page; the done tile reads UnitsDone from
        // here.
        var overall = new TrackerProgress
        {
            OrdersTotal = facts.Work.Sum(w => w.OrdersTotal),
            OrdersDone = facts.Work.Sum(w => w.OrdersDone),
            LinesTotal = facts.Work.Sum(w => w.LinesTotal),
            LinesDone = facts.Work.Sum(w => w.LinesDone),
            UnitsRequired = facts.Work.Sum(w => w.UnitsRequired),
            UnitsDone = facts.Work.Sum(w => w.UnitsDone),
            UnitsShorted = facts.Work.Sum(w => w.UnitsShorted),
        };

        // Work is grouped by Scope, or by Number when Scope is null, ignoring case. "A1" and "a1"
        // merge into one group whose key keeps the first-seen casing. Users and Devices stay empty
        // on these rows.
        var scopeSplit = facts.Work
            .GroupBy(w => w.Scope ?? w.Number, StringComparer.OrdinalIgnoreCase)
            .Select(g => new TrackerSplitRow
            {
                Key = g.Key,
                Label = g.Key,
                Progress = new TrackerProgress
                {
                    OrdersTotal = g.Sum(w => w.OrdersTotal),
                    OrdersDone = g.Sum(w => w.OrdersDone),
                    LinesTotal = g.Sum(w => w.LinesTotal),
                    LinesDone = g.Sum(w => w.LinesDone),
                    UnitsRequired = g.Sum(w => w.UnitsRequired),
                    UnitsDone = g.Sum(w => w.UnitsDone),
                    UnitsShorted = g.Sum(w => w.UnitsShorted),
                },
                LastActivityLocal = Local(g.Max(w => w.LastActivityUtc)),
            })
            .ToList();

        // Zone breakdowns from all work are merged by key, ignoring case. The label comes from the
        // first entry, users and devices are deduplicated without regard to case, and the latest
        // activity wins.
        var zoneSplit = facts.Work
            .SelectMany(w => w.ZoneBreakdown)
            .GroupBy(b => b.Key, StringComparer.OrdinalIgnoreCase)
            .Select(g => ToSplit(new TrackerBreakdownFact
            {
                Key = g.Key,
                Label = g.First().Label,
                UnitsRequired = g.Sum(b => b.UnitsRequired),
                UnitsDone = g.Sum(b => b.UnitsDone),
                UnitsShorted = g.Sum(b => b.UnitsShorted),
                LinesTotal = g.Sum(b => b.LinesTotal),
                LinesDone = g.Sum(b => b.LinesDone),
                OrdersTotal = g.Sum(b => b.OrdersTotal),
                OrdersDone = g.Sum(b => b.OrdersDone),
                Users = g.SelectMany(b => b.Users).Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
                Devices = g.SelectMany(b => b.Devices).Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
                LastActivityUtc = g.Max(b => b.LastActivityUtc),
            }, Local))
            .ToList();

        // Each labor row's Trend sums throughput whose stage equals the row's scope and whose
        // station equals its device, one value per hour, in hour order. Hours with no match are
        // left out rather than zeroed, so a trend can be shorter than the chart. Rows are sorted
        // with active users first, then by least idle time.
        var labor = facts.Labor
            .Select(l =>
            {
                // Idle minutes are floored and clamped at zero; a row counts as active while idle
                // is below StaleMinutes.
                var idle = MinutesSince(l.LastActivityUtc, nowUtc);
                return new TrackerLaborRow
                {
                    User = l.User,
                    Device = l.Device,
                    Scope = l.Scope,
                    Events = l.Events,
                    Units = l.Units,
                    UnitsPerHour = TrackerLaborCalculator.UnitsPerHour(l.Units, l.FirstActivityUtc, l.LastActivityUtc),
                    FirstActivityLocal = Local(l.FirstActivityUtc),
                    LastActivityLocal = Local(l.LastActivityUtc),
                    IdleMinutes = idle,
                    IsActive = idle < data.StaleMinutes,
                    Trend = facts.Throughput
                        .Where(t => t.Stage == l.Scope && t.Station == l.Device)
                        .GroupBy(t => t.HourUtc)
                        .OrderBy(g => g.Key)
                        .Select(g => g.Sum(t => t.Units))
                        .ToList(),
                };
            })
            .OrderByDescending(l => l.IsActive)
            .ThenBy(l => l.IdleMinutes)
            .ToList();

        // One label per hour bucket and one series per stage.
        var hours = facts.Throughput.Select(t => t.HourUtc).Distinct().Order().ToList();
        // Each stage's values line up with the distinct hour list, with 0 where a stage had
        // nothing in an hour. For example, hours [10:00, 11:00] with a stage active only at 11:00
        // give [0, n]. Labels are local "HH:mm" times, and the null-forgiving operator holds
        // because Local returns a value for any non-null input.
        var throughputChart = new ReportChartData
        {
            Labels = hours.Select(h => Local(h)!.Value.ToString("HH:mm")).ToList(),
            Series = facts.Throughput
                .GroupBy(t => t.Stage)
                .OrderBy(g => g.Key)
                .Select(g => new ReportChartSeries
                {
                    Label = g.Key,
                    Values = hours.Select(h => g.Where(t => t.HourUtc == h).Sum(t => t.Units)).ToList(),
                })
                .ToList(),
        };

        // One tile per backlog. The note formats SecondaryCount, or Count when that is null. A
        // backlog flagged as a warning shows the warning colour and Down tone only when its count
        // is above zero, so a flagged backlog of 0 stays neutral.
        var kpis = facts.Backlogs
            .Select(b => new TrackerKpi
            {
                Key = b.Key,
                Label = b.Label,
                Value = b.Count,
                Note = b.NoteFormat is null ? null : string.Format(b.NoteFormat, b.SecondaryCount ?? b.Count),
                IsWarning = b.IsWarning && b.Count > 0,
                Tone = b.IsWarning && b.Count > 0 ? TrackerKpiTone.Down : TrackerKpiTone.Neutral,
            })
            .ToList();
        // This tile counts done units across all work, not just the current page.
        kpis.Add(new TrackerKpi { Key = "done", Label = facts.DoneVerb, Value = overall.UnitsDone });
        // The rate tile is all throughput units over the labor window hours, as computed by the
        // calculator.
        kpis.Add(new TrackerKpi
        {
            Key = "rate",
            Label = "Units per hour",
            Value = TrackerLaborCalculator.WindowUnitsPerHour(facts.Throughput.Sum(t => t.Units), data.LaborWindowHours),
        });

        // The scope split is shown only when the source offers one and there are at least two
        // groups. Negative Skip is clamped to 0; for example, 600 rows with Skip 500 and Take 250
        // return 100 rows.
        return new PickPackTrackerReport
        {
            Mode = data.Mode,
            ScopeNoun = facts.ScopeNoun,
            RowNoun = facts.RowNoun,
            BreakdownNoun = facts.BreakdownNoun,
            DoneVerb = facts.DoneVerb,
            TimeZoneName = zone.Id,
            GeneratedLocal = Local(nowUtc)!.Value,
            LaborWindowHours = data.LaborWindowHours,
            StaleMinutes = data.StaleMinutes,
            Overall = overall,
            Kpis = kpis,
            HasScopeSplit = facts.HasScopeSplit && scopeSplit.Count > 1,
            ScopeSplit = scopeSplit,
            ZoneSplit = zoneSplit,
            HasLabor = labor.Count > 0,
            Labor = labor,
            Throughput = throughputChart,
            Rows = rows.Skip(Math.Max(0, data.Skip)).Take(take).ToList(),
            TotalRowCount = rows.Count,
        };
    }

    /// <summary>
    /// The risk calculator returns age, idle minutes and a stale flag from the row's times. A row
    /// is at risk only when it is stale and still has units remaining.
    /// </summary>
    private static TrackerWorkRow ToRow(TrackerWorkFact w, int staleMinutes, DateTime nowUtc, Func<DateTime?, DateTime?> local)
    {
        var (age, idle, stale) = TrackerRiskCalculator.Evaluate(w.StartedUtc, w.LastActivityUtc, w.ShipByUtc, staleMinutes, nowUtc);
        var progress = new TrackerProgress
        {
            OrdersTotal = w.OrdersTotal,
            OrdersDone = w.OrdersDone,
            LinesTotal = w.LinesTotal,
            LinesDone = w.LinesDone,
            UnitsRequired = w.UnitsRequired,
            UnitsDone = w.UnitsDone,
            UnitsShorted = w.UnitsShorted,
        };

        return new TrackerWorkRow
        {
            Key = w.Key,
            Number = w.Number,
            Url = w.Url,
            Status = w.Status,
            Customer = w.Customer,
            Scope = w.Scope,
            Cart = w.Cart,
            IsHeld = w.IsHeld,
            CartType = w.CartType,
            Compartment = w.Compartment,
            CartRows = w.CartRows,
            CartColumns = w.CartColumns,
            ShipByLocal = local(w.ShipByUtc),
            StartedLocal = local(w.StartedUtc),
            LastActivityLocal = local(w.LastActivityUtc),
            AgeMinutes = age,
            IdleMinutes = idle,
            IsAtRisk = stale && progress.UnitsRemaining > 0,
            Progress = progress,
            Breakdown = w.Breakdown.Select(b => ToSplit(b, local)).ToList(),
            UnitsOutsideFilter = w.UnitsOutsideFilter,
        };
    }

    /// <summary>
    /// Maps one breakdown fact to a split row, converting its last activity to local time through
    /// the supplied converter.
    /// </summary>
    private static TrackerSplitRow ToSplit(TrackerBreakdownFact b, Func<DateTime?, DateTime?> local) => new()
    {
        Key = b.Key,
        Label = b.Label,
        Url = b.Url,
        Progress = new TrackerProgress
        {
            OrdersTotal = b.OrdersTotal,
            OrdersDone = b.OrdersDone,
            LinesTotal = b.LinesTotal,
            LinesDone = b.LinesDone,
            UnitsRequired = b.UnitsRequired,
            UnitsDone = b.UnitsDone,
            UnitsShorted = b.UnitsShorted,
        },
        Users = b.Users,
        Devices = b.Devices,
        Row = b.Row,
        Column = b.Column,
        LastActivityLocal = local(b.LastActivityUtc),
    };

    /// <summary>
    /// Whole minutes elapsed, rounded down. A time at or after nowUtc gives 0; 90 seconds ago gives
    /// 1.
    /// </summary>
    private static int MinutesSince(DateTime utc, DateTime nowUtc)
    {
        var minutes = (nowUtc - utc).TotalMinutes;
        return minutes <= 0 ? 0 : (int)Math.Floor(minutes);
    }
}
