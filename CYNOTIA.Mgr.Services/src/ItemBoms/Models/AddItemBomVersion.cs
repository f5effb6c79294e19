using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ItemBoms.Models;

/// <summary>
/// Authoring payload for another version of an item's existing BOM.
/// </summary>
public sealed record AddItemBomVersion
{
    public int ItemMasterId { get; init; }

    public Guid? FacilityId { get; init; }

    /// <summary>
    /// Draft or Active; any other status is refused.
    /// </summary>
    public ItemBomVersionStatus Status { get; init; } = ItemBomVersionStatus.Draft;

    /// <summary>
    /// Start of a scheduled window; only allowed on a Draft.
    /// </summary>
    public DateTime? EffectiveDatetime { get; init; }

    /// <summary>
    /// End of a scheduled window; only allowed on a Draft.
    /// </summary>
    public DateTime? ExpirationDatetime { get; init; }

    public int OutputQuantity { get; init; } = 1;

    public decimal Yield { get; init; } = 1.0m;

    public string? Notes { get; init; }

    public IReadOnlyList<DraftItemBomComponent> Components { get; init; } = Array.Empty<DraftItemBomComponent>();
}
