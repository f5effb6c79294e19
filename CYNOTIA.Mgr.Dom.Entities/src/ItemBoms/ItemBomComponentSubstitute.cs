using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities.ItemBoms;

/// <summary>
/// An explicit substitute, attached to a specific BOM
/// component line; the substitute is pooled alongside the primary component
/// item when computing that component's available, with a converted quantity
/// scaled by <see cref="SubstitutionRatio"/>.
/// </summary>
public class ItemBomComponentSubstitute : UniqueKeyedBaseEntity
{
    /// <summary>
    /// The ratio defaults to 1.0 so that a newly created substitute is a straight swap.
    /// </summary>
    public ItemBomComponentSubstitute()
    {
        ItemBomComponent = null;
        SubstituteItemMaster = null;
        SubstitutionRatio = 1.0m;
    }

    /// <summary>FK to the parent BOM component line this substitute applies to.</summary>
    public Guid ItemBomComponentId { get; set; }
    /// <summary>Navigation back to the parent component line.</summary>
    public ItemBomComponent ItemBomComponent { get; set; }

    /// <summary>FK to the alternate <see cref="ItemMaster"/> that can also satisfy this component.</summary>
    public int SubstituteItemMasterId { get; set; }
    /// <summary>Navigation to the substitute item.</summary>
    public ItemMaster SubstituteItemMaster { get; set; }

    /// <summary>Lower numbers ranked first for availability summation.</summary>
    public int Priority { get; set; }

    /// <summary>Multiplier applied when pooling the substitute: <c>convertedQty = substituteAvailable * (SubstitutionRatio / primaryQty)</c>. Default 1.0 = straight swap.</summary>
    public decimal SubstitutionRatio { get; set; }
}
