namespace CYNOTIA.Mgr.Services.Items.Core.Models;

/// <summary>
/// Merges the source item into the destination item; the source is deleted afterwards.
/// </summary>
public class MergeItemsWithIds
{
    public int SourceId { get; set; }
    public int DestinationId { get; set; }
    public bool KeepBundleItems { get; set; }
    public bool KeepDedicatedLocs { get; set; }
    public bool KeepAliases { get; set; }
    public bool GenerateAliasFromSource { get; set; }

    /// <summary>
    /// Names of the ItemMaster fields copied from the source onto the destination.
    /// </summary>
    public List<string> OverwriteFields { get; set; } = [];
}
