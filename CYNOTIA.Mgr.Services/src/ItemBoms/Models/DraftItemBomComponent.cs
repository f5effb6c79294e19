namespace CYNOTIA.Mgr.Services.ItemBoms.Models;

/// <summary>
/// One component line of a BOM version being authored.
/// </summary>
public sealed record DraftItemBomComponent
{
    public int Sequence { get; init; }

    public int ItemMasterId { get; init; }

    /// <summary>
    /// Quantity per parent unit produced.
    /// </summary>
    public decimal Quantity { get; init; }
}
