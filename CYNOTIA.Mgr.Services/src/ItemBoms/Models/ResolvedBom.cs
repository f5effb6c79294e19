namespace CYNOTIA.Mgr.Services.ItemBoms.Models;

/// <summary>
/// A fully resolved and flattened bill of materials for a produced item, taken from a published
/// item BOM version (identified by <c>SourceItemBomVersionId</c>). Every component carries an
/// <c>EffectiveQuantity</c> alongside its <c>ScrapFactor</c>.
/// </summary>
public sealed record ResolvedBom(
    int ProducedItemMasterId,
    Guid? FacilityId,
    Guid SourceItemBomVersionId,
    int OutputQuantity,
    decimal Yield,
    IReadOnlyList<ResolvedBomComponent> Components);
