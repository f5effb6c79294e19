namespace CYNOTIA.Mgr.Services.ItemBoms.Models;

/// <summary>
/// Authoring payload for setting the active item BOM.
/// </summary>
public sealed record SetActiveItemBom
{
    public int ItemMasterId { get; init; }

    public Guid? FacilityId { get; init; }

    /// <summary>
    /// Defaults to one when the caller does not set it.
    /// </summary>
    public int OutputQuantity { get; init; } = 1;

    public decimal Yield { get; init; } = 1.0m;

    public string? Notes { get; init; }

    /// <summary>
    /// Defaults to an empty array, so a request that never sets components yields no components
    /// rather than null.
    /// </summary>
    public IReadOnlyList<DraftItemBomComponent> Components { get; init; } = Array.Empty<DraftItemBomComponent>();
}
