using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Shared.Models;

/// <summary>
/// An item alias flattened for responses: its value, the item it belongs to and the pack quantity
/// it stands for.
/// </summary>
public class FlatItemAlias
{
    public FlatItemAlias()
    {
        Description = string.Empty;
        Value = string.Empty;
    }

    public FlatItemAlias(ItemAlias alias) : this()
    {
        Id = alias.Id;
        Value = alias.Value;
    }

    public int Id { get; set; }
    public int ItemId { get; set; }
    public int ItemMasterId { get; set; }
    public string Description { get; set; }
    public string Value { get; set; }
    public int Quantity { get; set; }
}
