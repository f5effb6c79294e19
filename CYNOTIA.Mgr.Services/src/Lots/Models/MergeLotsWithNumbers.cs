namespace CYNOTIA.Mgr.Services.Lots.Models;

/// <summary>
/// Merge by number, for callers that only know lot numbers rather than
/// database ids.
/// </summary>
public class MergeLotsWithNumbers
{
    /// <summary>
    /// Identifies the lots by lot number alone, so the value must match an existing lot number
    /// exactly.
    /// </summary>
    public string SourceLotNumber { get; set; } = string.Empty;

    public string DestinationLotNumber { get; set; } = string.Empty;

    public bool KeepSourceExpirationDate { get; set; }
}
