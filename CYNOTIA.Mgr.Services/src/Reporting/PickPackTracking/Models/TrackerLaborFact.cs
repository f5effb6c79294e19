namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

/// <summary>
/// One worker's stamping activity on one Labor station: when they were working there and how
/// many events and units they stamped. The user is a login, not a person's name. A null Device
/// is a Labor station with no Station object bound to it.
/// </summary>
public class TrackerLaborFact
{
    public string User { get; set; } = string.Empty;
    /// <summary>
    /// Device and Scope may both be null, so grouping by them must allow a null key.
    /// </summary>
    public string? Device { get; set; }
    public string? Scope { get; set; }
    public int Events { get; set; }
    public int Units { get; set; }
    /// <summary>
    /// Both bounds are UTC; the row form projects them into local time and works out idle minutes
    /// from the last one.
    /// </summary>
    public DateTime FirstActivityUtc { get; set; }
    public DateTime LastActivityUtc { get; set; }
}
