namespace CYNOTIA.Mgr.Services.Lots.Models;

/// <summary>
/// Merge all of one lot's inventory onto another (Lots screen).
/// </summary>
public class MergeLotsWithIds
{
    public int SourceId { get; set; }

    public int DestinationId { get; set; }

    /// <summary>
    /// When false, the destination lot keeps its own expiration date.
    /// </summary>
    public bool KeepSourceExpirationDate { get; set; }
}
