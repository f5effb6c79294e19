using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities.ItemBoms;

/// <summary>
/// Logical bill-of-materials document for an assembled finished good.
/// Facility-scoped (<see cref="FacilityId"/>), one active BOM per item + facility
/// at a time. Versions hold the actual component lists; subassemblies are
/// nested by referencing another item's BOM as a component.
/// </summary>
public class ItemBom : UniqueKeyedBaseEntity
{
    /// <summary>
    /// Starts with no versions, and IsActive is false until it is set.
    /// </summary>
    public ItemBom()
    {
        ItemMaster = null;
        Versions = new List<ItemBomVersion>();
    }

    /// <summary>FK to the finished good this BOM assembles.</summary>
    public int ItemMasterId { get; set; }
    /// <summary>Navigation to the finished good.</summary>
    public ItemMaster ItemMaster { get; set; }

    /// <summary>Facility this BOM applies to. Null = applies at every facility (rare; defaults to null per scope rules).</summary>
    public Guid? FacilityId { get; set; }
    /// <summary>Navigation to the optional facility scope.</summary>
    public Facility Facility { get; set; }

    /// <summary>Operational flag. Inactive BOMs are skipped during AFS rollup and in the BOM Editor's default filter; existing references are preserved.</summary>
    public bool IsActive { get; set; }

    /// <summary>Ordered by <see cref="ItemBomVersion.VersionNumber"/>; in practice there is exactly one Released version per BOM, plus possibly a Draft being edited.</summary>
    public List<ItemBomVersion> Versions { get; set; }
}
