namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

/// <summary>
/// One stamping or picking request within the window, with its progress so far. Carries enough to
/// place the row in the page's customer-then-cart grouping and to show its progress.
/// </summary>
public class TrackerWorkFact
{
    /// <summary>
    /// Copied straight to the row Key, which must stay stable across refreshes for the page to keep
    /// expanded rows.
    /// </summary>
    public string Key { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
    public string? Url { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? Customer { get; set; }
    public string? Scope { get; set; }
    public string? Cart { get; set; }
    public string? CartType { get; set; }
    public string? Compartment { get; set; }
    /// <summary>
    /// Both null when the request has no cart shape to draw.
    /// </summary>
    public int? CartRows { get; set; }
    public int? CartColumns { get; set; }
    public bool IsHeld { get; set; }
    /// <summary>
    /// UTC here; the row carries the local projection, null when no lead date exists.
    /// </summary>
    public DateTime? ShipByUtc { get; set; }
    public DateTime? StartedUtc { get; set; }
    public DateTime? LastActivityUtc { get; set; }
    /// <summary>
    /// Totals for the whole request, not just the window; UnitsOutsideFilter holds the part dated
    /// outside it.
    /// </summary>
    public int OrdersTotal { get; set; }
    public int OrdersDone { get; set; }
    public int LinesTotal { get; set; }
    public int LinesDone { get; set; }
    public int UnitsRequired { get; set; }
    public int UnitsDone { get; set; }
    public int UnitsShorted { get; set; }

    /// <summary>Units of this request's own activity dated outside the filter window. Zero when the request's activity is all inside the window.</summary>
    public int UnitsOutsideFilter { get; set; }

    /// <summary>Per output-station split of the unit totals.</summary>
    public List<TrackerBreakdownFact> Breakdown { get; set; } = [];

    /// <summary>The same totals split by zone.</summary>
    public List<TrackerBreakdownFact> ZoneBreakdown { get; set; } = [];
}
