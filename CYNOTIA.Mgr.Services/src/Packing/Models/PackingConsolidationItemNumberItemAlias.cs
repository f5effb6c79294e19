namespace CYNOTIA.Mgr.Services.Packing.Models;

/// <summary>
/// Item number and aliases for consolidations.
/// Used for fast barcode matching in mobile packing workflows.
/// </summary>
public class PackingConsolidationItemNumberItemAlias()
{
    /// <summary>
    /// The consolidation's number.
    /// </summary>
    public string ConsolidationNumber { get; set; } = string.Empty;

    /// <summary>
    /// The item's number.
    /// </summary>
    public string ItemNumber { get; set; } = string.Empty;

    /// <summary>
    /// The collection of the item's aliases.
    /// </summary>
    public List<string> ItemAliases { get; set; } = [];
}
