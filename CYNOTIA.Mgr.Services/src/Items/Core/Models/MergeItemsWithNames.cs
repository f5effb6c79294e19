namespace CYNOTIA.Mgr.Services.Items.Core.Models;

/// <summary>
/// Same merge as MergeItemsWithIds, with each item given by number and client.
/// </summary>
public class MergeItemsWithNames
{
    public string SourceItemNumber { get; set; } = string.Empty;
    public string? SourceClient { get; set; }
    public string DestinationItemNumber { get; set; } = string.Empty;
    public string? DestinationClient { get; set; }
    public bool KeepBundleItems { get; set; }
    public bool KeepDedicatedLocs { get; set; }
    public bool KeepAliases { get; set; }
    public bool GenerateAliasFromSource { get; set; }
    public List<string> OverwriteFields { get; set; } = [];
}
