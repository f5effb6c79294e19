namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

/// <summary>
/// One group of a split (an order, a zone, a package) as the page sees it: its progress, who
/// worked it and when it was last touched, in local time.
/// </summary>
public class TrackerSplitRow
{
    public string Key { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string? Url { get; set; }
    public TrackerProgress Progress { get; set; } = new();
    public List<string> Users { get; set; } = [];
    public List<string> Devices { get; set; } = [];
    public int? Row { get; set; }
    public int? Column { get; set; }
    public DateTime? LastActivityLocal { get; set; }
}
