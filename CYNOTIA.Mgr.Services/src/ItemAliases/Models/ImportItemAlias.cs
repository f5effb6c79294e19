namespace CYNOTIA.Mgr.Services.ItemAliases.Models;

/// <summary>
/// One import row: an alias value linked to the item with the given number.
/// </summary>
public class ImportItemAlias
{
    public string Value { get; set; } = string.Empty;
    public string ItemNumber { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int Quantity { get; set; }
}
