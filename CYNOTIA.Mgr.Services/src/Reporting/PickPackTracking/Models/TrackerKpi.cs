namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

/// <summary>
/// One headline number of the tracker, drawn as a tile: a backlog count or a rate.
/// </summary>
public class TrackerKpi
{
    /// <summary>Stable code of the tile, the backlog key where the tile comes from a backlog.</summary>
    public string Key { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public int Value { get; set; }

    /// <summary>Subnote under the value (the backlog's note format filled in); null for none.</summary>
    public string? Note { get; set; }
    public TrackerKpiTone Tone { get; set; }

    /// <summary>When set the tile is drawn in the warning colour.</summary>
    public bool IsWarning { get; set; }
}
