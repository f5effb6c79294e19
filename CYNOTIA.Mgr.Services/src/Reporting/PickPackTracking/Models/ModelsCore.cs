using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Services.Reporting.Models;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

/// <summary>
/// report payload for the pick-pack tracker dashboard. the working set is open pick
/// tickets and their lines, so a row is work one person is assigned, and the backlog
/// is the open work that has not started yet.
/// </summary>
public class PickPackTrackerReport
{
    /// <summary>
    /// StageFlow or SinglePick only. Zone is a filter, not a mode.
    /// </summary>
    public PickPackTrackerMode Mode { get; set; }

    /// <summary>
    /// the labels the page uses for its scope, row and breakdown groups.
    /// </summary>
    public string ScopeNoun { get; set; } = string.Empty;

    /// <summary>
    /// noun used for a row in the work table.
    /// </summary>
    public string RowNoun { get; set; } = string.Empty;

    /// <summary>
    /// noun used for a grouping in the breakdown table.
    /// </summary>
    public string BreakdownNoun { get; set; } = string.Empty;

    /// <summary>
    /// past-tense verb the page uses for finished work ("staged", "picked").
    /// </summary>
    public string DoneVerb { get; set; } = string.Empty;

    /// <summary>
    /// IANA id of the timezone local report timestamps are rendered in.
    /// </summary>
    public string TimeZoneName { get; set; } = string.Empty;

    /// <summary>
    /// when the report was assembled, in that timezone.
    /// </summary>
    public DateTime GeneratedLocal { get; set; }

    /// <summary>
    /// how many hours of activity the throughput charts and rates reach back, echoed
    /// from the request so the page can label the window.
    /// </summary>
    public int LaborWindowHours { get; set; }

    /// <summary>
    /// echoes how long a worker stays on shift without activity, so the page can say
    /// when that window belongs to.
    /// </summary>
    public int StaleMinutes { get; set; }

    /// <summary>
    /// overall progress over the selected scope.
    /// </summary>
    public TrackerProgress Overall { get; set; } = new();

    /// <summary>
    /// the handful of numbers worth a glance up top.
    /// </summary>
    public List<TrackerKpi> Kpis { get; set; } = [];

    /// <summary>
    /// true when the scope split has more than one group.
    /// </summary>
    public bool HasScopeSplit { get; set; }

    /// <summary>
    /// order split for fulfillment, where the scope is an order.
    /// </summary>
    public List<TrackerSplitRow> ScopeSplit { get; set; } = [];

    /// <summary>
    /// zone split for receipt, where the scope is a pallet.
    /// </summary>
    public List<TrackerSplitRow> ZoneSplit { get; set; } = [];

    /// <summary>
    /// true when any work has logged activity in the labor window.
    /// </summary>
    public bool HasLabor { get; set; }

    /// <summary>
    /// who is working, who was working and has gone quiet, and where the rest sit.
    /// </summary>
    public List<TrackerLaborRow> Labor { get; set; } = [];

    /// <summary>
    /// throughput chart bucketed by sub-zone over the labor window.
    /// </summary>
    public ReportChartData Throughput { get; set; } = new();

    /// <summary>
    /// who took the work, by name.
    /// </summary>
    public List<TrackerWorkRow> Rows { get; set; } = [];

    /// <summary>
    /// rows before the selected page was sliced; equals <see cref="Rows"/> count when one page holds everything.
    /// </summary>
    public int TotalRowCount { get; set; }
}

/// <summary>
/// query selections for the pick-pack tracker report.
/// when the requester has more facilities, areas, or zones accessible than are
/// selected here, the service limits everything to what overlaps those selections.
/// </summary>
public class ReportPickPackTrackerFormData
{
    /// <summary>
    /// which tracker the report builds over, per the segmented control.
    /// </summary>
    [JsonPropertyName("mode")]
    public PickPackTrackerMode Mode { get; set; }

    /// <summary>
    /// warehouses to include; null or empty means every warehouse the requester can see.
    /// </summary>
    [JsonPropertyName("facilityIds")]
    public List<Guid>? FacilityIds { get; set; }

    /// <summary>
    /// areas whose zones limit the report; only meaningful for the fulfillment mode,
    /// which otherwise ignores zones entirely.
    /// </summary>
    [JsonPropertyName("areaIds")]
    public List<int>? AreaIds { get; set; }

    /// <summary>
    /// zones to narrow the report; null or empty means every accessible zone.
    /// </summary>
    [JsonPropertyName("zoneIds")]
    public List<int>? ZoneIds { get; set; }

    /// <summary>
    /// hours of activity the labor and throughput windows reach back.
    /// </summary>
    [JsonPropertyName("laborWindowHours")]
    public int LaborWindowHours { get; set; } = 8;

    /// <summary>
    /// how long a worker can go without logging activity and still count as on shift.
    /// </summary>
    [JsonPropertyName("staleMinutes")]
    public int StaleMinutes { get; set; } = 15;

    /// <summary>
    /// when true, single-pick open counts include on-hold tickets in addition to pending and in progress.
    /// </summary>
    [JsonPropertyName("includeHeld")]
    public bool IncludeHeld { get; set; }

    /// <summary>
    /// rows per page; zero or less lets the service fall back to its own default.
    /// </summary>
    [JsonPropertyName("take")]
    public int Take { get; set; } = 250;

    /// <summary>
    /// rows to skip from the top of the worked set.
    /// </summary>
    [JsonPropertyName("skip")]
    public int Skip { get; set; }
}

/// <summary>
/// backlog value and optional pct-of-total for tile subnote (e.g. 97.8% short-picked).
/// </summary>
public class TrackerBacklogFact
{
    /// <summary>
    /// stable code for the backlog bucket.
    /// </summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// short label shown above the count.
    /// </summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// count for the bucket.
    /// </summary>
    public int Count { get; set; }

    /// <summary>
    /// optional secondary value (e.g. paired processed count for an inline note).
    /// </summary>
    public int? SecondaryCount { get; set; }

    /// <summary>
    /// when set, the tile also renders a subnote formatted with the pct-of-total.
    /// </summary>
    public string? NoteFormat { get; set; }

    /// <summary>
    /// when set, the tile applies the warn_tile color.
    /// </summary>
    public bool IsWarning { get; set; }
}

/// <summary>
/// a grouping a worker's own work can be broken down by, zone, or aisle for the receive side.
/// </summary>
public class TrackerBreakdownFact
{
    /// <summary>
    /// stable code for the breakdown group.
    /// </summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// display label for the group.
    /// </summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// optional supervisor page path filtered to this breakdown row for report drill-down.
    /// </summary>
    public string? Url { get; set; }

    /// <summary>
    /// order lines or pallet work measured for this group.
    /// </summary>
    public int UnitsRequired { get; set; }

    /// <summary>
    /// completed portion for the group.
    /// </summary>
    public int UnitsDone { get; set; }

    /// <summary>
    /// portion that were short-picked or put away short for the group.
    /// </summary>
    public int UnitsShorted { get; set; }

    /// <summary>
    /// distinct order lines in scope (fulfillment) for the group; zero for receive pallets.
    /// </summary>
    public int LinesTotal { get; set; }

    /// <summary>
    /// order lines in a completed state for the group; zero for receive pallets.
    /// </summary>
    public int LinesDone { get; set; }

    /// <summary>
    /// distinct outbound orders represented in the group.
    /// </summary>
    public int OrdersTotal { get; set; }

    /// <summary>
    /// orders considered complete for this grouping under the job's rules.
    /// </summary>
    public int OrdersDone { get; set; }

    /// <summary>
    /// users who worked in this group from the source history.
    /// </summary>
    public List<string> Users { get; set; } = [];

    /// <summary>
    /// handheld device ids tied to the work in this group when captured.
    /// </summary>
    public List<string> Devices { get; set; } = [];

    /// <summary>
    /// optional grid row index for bin-style maps in the report.
    /// </summary>
    public int? Row { get; set; }

    /// <summary>
    /// optional grid column index for bin-style maps in the report.
    /// </summary>
    public int? Column { get; set; }

    /// <summary>
    /// latest moment the group shows activity.
    /// </summary>
    public DateTime? LastActivityUtc { get; set; }
}

/// <summary>
/// one output of loading the job facts: everything the tracker presents, ready to compose.
/// </summary>
public class TrackerFactSet
{
    /// <summary>
    /// the labels the slice belongs under, copied onto the report.
    /// </summary>
    public string ScopeNoun { get; set; } = string.Empty;

    /// <summary>
    /// noun used for a row in the work table.
    /// </summary>
    public string RowNoun { get; set; } = string.Empty;

    /// <summary>
    /// noun used for a grouping in the breakdown table.
    /// </summary>
    public string BreakdownNoun { get; set; } = string.Empty;

    /// <summary>
    /// past-tense verb the page uses for finished work, copied onto the report.
    /// </summary>
    public string DoneVerb { get; set; } = string.Empty;

    /// <summary>
    /// true when the scope split has more than one group worth showing.
    /// </summary>
    public bool HasScopeSplit { get; set; }

    /// <summary>
    /// who is working, per worker.
    /// </summary>
    public List<TrackerWorkFact> Work { get; set; } = [];

    /// <summary>
    /// who was working inside the labor window, by when their last entry logged.
    /// </summary>
    public List<TrackerLaborFact> Labor { get; set; } = [];

    /// <summary>
    /// finished units bucketed by lane, over the labor window.
    /// </summary>
    public List<TrackerThroughputFact> Throughput { get; set; } = [];

    /// <summary>
    /// the work still waiting, so the page can say the day is not finished.
    /// </summary>
    public List<TrackerBacklogFact> Backlogs { get; set; } = [];
}
