namespace CYNOTIA.Mgr.Services.ItemAliases.Models;

/// <summary>
/// One alias linked to an item, with the link's description and quantity.
/// </summary>
public class ItemAliasInfo
{
    public int Id { get; set; }
    public int ItemId { get; set; }
    public string? Description { get; set; }
    public string? Value { get; set; }
    public int Quantity { get; set; }
}
