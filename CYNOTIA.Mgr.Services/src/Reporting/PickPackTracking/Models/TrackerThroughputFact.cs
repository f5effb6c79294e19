namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

/// <summary>
/// Units moved in one hourly bucket, for the throughput-by-hour chart, per stage and output station.
/// </summary>
public class TrackerThroughputFact
{
    public string Stage { get; set; } = string.Empty;
    /// <summary>
    /// Truncated to the hour in UTC; the chart labels come from these buckets, so a fact between
    /// two hours would form a bucket of its own.
    /// </summary>
    public DateTime HourUtc { get; set; }
    public int Units { get; set; }

    /// <summary>The output station the units flowed through.</summary>
    public string? Station { get; set; }
}
