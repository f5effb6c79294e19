namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

/// <summary>
/// One worker's contribution on one Labor device within the window: how many events and units
/// they stamped there, throughput per hour, when they were first and last seen, and how long
/// since that last sighting. The user is a login, not a person's name.
/// </summary>
public class TrackerLaborRow
{
    public string User { get; set; } = string.Empty;
    public string? Device { get; set; }
    public string? Scope { get; set; }
    public int Events { get; set; }
    public int Units { get; set; }
    /// <summary>
    /// Units divided by hours of activity; a single stamp leaves first and last equal, so the span
    /// can be zero.
    /// </summary>
    public double UnitsPerHour { get; set; }
    /// <summary>
    /// Null only when no activity time could be projected; the fact form always carries both
    /// bounds.
    /// </summary>
    public DateTime? FirstActivityLocal { get; set; }
    public DateTime? LastActivityLocal { get; set; }
    /// <summary>
    /// Counted from the last activity to now, so it keeps growing between refreshes while the
    /// stored counts stay fixed.
    /// </summary>
    public int IdleMinutes { get; set; }
    public bool IsActive { get; set; }

    /// <summary>Units across the buckets of the worker's activity, for the row's sparkline.</summary>
    public List<int> Trend { get; set; } = [];
}
