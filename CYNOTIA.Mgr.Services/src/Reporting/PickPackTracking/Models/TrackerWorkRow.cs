namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

/// <summary>
/// One request as the client page sees it: timestamps projected into the viewer's local time,
/// age and idle computed against now, and the progress already divided down. The grouping,
/// sorting, and at-risk badge run from these numbers in the browser; no formatted string crosses
/// the wire.
/// </summary>
public class TrackerWorkRow
{
    /// <summary>Stable identity of the row across a refresh.</summary>
    public string Key { get; set; } = string.Empty;
    /// <summary>
    /// Shown to the user; Key, not Number, identifies the row.
    /// </summary>
    public string Number { get; set; } = string.Empty;
    public string? Url { get; set; }

    /// <summary>Current status name of the request.</summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>Customer that owns the request's cart; the page's first grouping level.</summary>
    public string? Customer { get; set; }

    /// <summary>
    /// Not a grouping level; only Customer and Cart group rows on the page.
    /// </summary>
    public string? Scope { get; set; }

    /// <summary>Cart barcode that delimits the request's batch; the page's second grouping level.</summary>
    public string? Cart { get; set; }

    /// <summary>Whether the request was stopped. Independent of Status: a request can be held while in progress, or held and complete.</summary>
    public bool IsHeld { get; set; }

    /// <summary>Cart type plus which compartment of it this request fills.</summary>
    public string? CartType { get; set; }
    public string? Compartment { get; set; }

    /// <summary>Drawer geometry of the shape the request fills.</summary>
    public int? CartRows { get; set; }
    public int? CartColumns { get; set; }

    /// <summary>Local-time projections; null when the step has not begun (no lead date, no first activity).</summary>
    public DateTime? ShipByLocal { get; set; }
    public DateTime? StartedLocal { get; set; }
    public DateTime? LastActivityLocal { get; set; }

    /// <summary>Minutes since the request began; zero before it begins.</summary>
    public int AgeMinutes { get; set; }

    /// <summary>Minutes since anything was last touched.</summary>
    public int IdleMinutes { get; set; }

    /// <summary>True when the ship-by time is close and the request is still undone.</summary>
    public bool IsAtRisk { get; set; }
    /// <summary>
    /// Built fresh for each row, so rows never share an instance; UnitsRemaining and
    /// PercentComplete come from it.
    /// </summary>
    public TrackerProgress Progress { get; set; } = new();

    /// <summary>Per output-station split within the request, for its expanded row.</summary>
    public List<TrackerSplitRow> Breakdown { get; set; } = [];

    /// <summary>Units of this request's own activity outside the filter window. Zero when the request is wholly inside it.</summary>
    public int UnitsOutsideFilter { get; set; }
}
