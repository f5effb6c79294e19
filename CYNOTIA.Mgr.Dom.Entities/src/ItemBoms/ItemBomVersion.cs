using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.ItemBoms;

/// <summary>
/// Versioned snapshot of a BOM's component list. Only versions with
/// <see cref="Status"/> = <see cref="ItemBomVersionStatus.Released"/> are
/// consumed by the AFS rollup or by execution. Drafts can be edited and then
/// transitioned to Released; superseded versions remain referenceable for
/// completed work orders.
/// </summary>
public class ItemBomVersion : UniqueKeyedBaseEntity
{
    /// <summary>
    /// Defaults of OutputQuantity 1 and Yield 1.0 mean no scaling until they are edited.
    /// </summary>
    public ItemBomVersion()
    {
        ItemBom = null;
        Components = new List<ItemBomComponent>();
        OutputQuantity = 1;
        Yield = 1.0m;
    }

    /// <summary>FK to the parent <see cref="ItemBom"/>.</summary>
    public Guid ItemBomId { get; set; }
    /// <summary>Navigation back to the owning BOM document.</summary>
    public ItemBom ItemBom { get; set; }

    /// <summary>Monotonic per parent BOM, assigned at save (1 for the first version).</summary>
    public int VersionNumber { get; set; }

    /// <summary>Snapshot taken at release; never modified once status is Released.</summary>
    public DateTime EffectiveFromUtc { get; set; }
    /// <summary>Set at supersede time when a newer version takes over; restricted draft edits past this stamp.</summary>
    public DateTime? EffectiveThroughUtc { get; set; }

    /// <summary>Lifecycle marker; only <see cref="ItemBomVersionStatus.Released"/> is consumed by AFS rollup.</summary>
    public ItemBomVersionStatus Status { get; set; }

    /// <summary>Yield denominator: quantity of finished unit produced per parent build. Top-level availability divides by this.</summary>
    public int OutputQuantity { get; set; }

    /// <summary>Fraction of each component qty consumed that survives into the output (0–1). Lower = more waste. Used to scale required qty during the AFS rollup.</summary>
    public decimal Yield { get; set; }

    /// <summary>Free-form engineering notes attached to this version.</summary>
    public string Notes { get; set; }

    /// <summary>Ordered by <see cref="ItemBomComponent.Sequence"/>; one entry per ingredient line.</summary>
    public List<ItemBomComponent> Components { get; set; }
}
