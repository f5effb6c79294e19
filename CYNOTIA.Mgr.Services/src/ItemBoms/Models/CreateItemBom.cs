namespace CYNOTIA.Mgr.Services.ItemBoms.Models;

/// <summary>
/// Authoring payload for a new Draft BOM version of an item.
/// </summary>
public sealed record CreateItemBom
{
    public int ItemMasterId { get; init; }

    public Guid? FacilityId { get; init; }

    public int OutputQuantity { get; init; } = 1;

    public decimal Yield { get; init; } = 1.0m;

    public string? Notes { get; init; }

    public IReadOnlyList<DraftItemBomComponent> Components { get; init; } = Array.Empty<DraftItemBomComponent>();
}
