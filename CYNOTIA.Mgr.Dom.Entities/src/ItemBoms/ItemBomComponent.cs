using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities.ItemBoms;

/// <summary>
/// One ingredient line of a BOM version. Traversal rule: if
/// <see cref="ItemMasterId"/> has its own active BOM at the demand's
/// facility it is treated as a subassembly (recurse into it); otherwise
/// it is a leaf and must be stocked as inventory.
/// </summary>
public class ItemBomComponent : UniqueKeyedBaseEntity
{
    /// <summary>
    /// New lines start with no substitutes and with zero quantity and zero scrap.
    /// </summary>
    public ItemBomComponent()
    {
        ItemBomVersion = null;
        ItemMaster = null;
        Substitutes = new List<ItemBomComponentSubstitute>();
    }

    /// <summary>FK to the parent version.</summary>
    public Guid ItemBomVersionId { get; set; }
    /// <summary>Navigation back to the parent version.</summary>
    public ItemBomVersion ItemBomVersion { get; set; }

    /// <summary>Explicit ordering for the BOM Editor grid (drag handle writes here on save).</summary>
    public int Sequence { get; set; }

    /// <summary>FK to the ingredient. May itself point to an assembled item (subassembly) or a regular stocked item (leaf).</summary>
    public int ItemMasterId { get; set; }
    /// <summary>Navigation to the ingredient <see cref="ItemMaster"/>.</summary>
    public ItemMaster ItemMaster { get; set; }

    /// <summary>Quantity per parent unit produced, expressed in the component's stock unit of measure.</summary>
    public decimal Quantity { get; set; }

    /// <summary>Additional fractional consumption factor for yield/scrap, e.g. 0.05 = 5% overconsumption.</summary>
    public decimal ScrapFactor { get; set; }

    /// <summary>When true, the BOM AFS calc ignores this line for the limiting-component determination (availability still reports zero if shortage was caused by an optional line).</summary>
    public bool IsOptional { get; set; }

    /// <summary>When true, this component is consumed by any downstream build chain rather than stocked. Used for "ambient" categories that can't be practically stocked (air-fill, fill-and-seal liquid, heat, electrical). Skips required-qty contribution in the AFS rollup, excludes the line from BOM Editor component autocomplete, and hides it from the Item Wizard sidebar at workstations.</summary>
    public bool IsPhantom { get; set; }

    /// <summary>Optional integer that orders multi-step sequential builds. Null = direct (no operation); same value = concurrent.</summary>
    public int? OperationSequence { get; set; }

    /// <summary>Substitutes attached to this line, ordered by <see cref="ItemBomComponentSubstitute.Priority"/>.</summary>
    public List<ItemBomComponentSubstitute> Substitutes { get; set; }
}
