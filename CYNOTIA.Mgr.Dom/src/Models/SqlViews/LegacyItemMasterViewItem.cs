/*
 * Carries one legacy item-master row as plain get/set properties with no logic or imports. The row
 * holds identity and description, dimensions and weight, and lot/serial/production-date flags. It
 * also holds restock, pickface, area and cell limits, location, zone and alias strings, the active
 * flag, costs, on-hand quantity and cycle-count data.
 */
namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

public class LegacyItemMasterViewItem
{
    public int Id { get; set; }

    public string ItemNumber { get; set; }

    public string? ItemDescription { get; set; }

    public string? Category { get; set; }


    /// <summary>
    /// Spelled Subcategory here but SubCategory in ItemMastersView; name matching between the two
    /// works only if it ignores case.
    /// </summary>
    public string? Subcategory { get; set; }

    public decimal? ItemWeight { get; set; }


    public string? ImageUrl { get; set; }

    public string? Department { get; set; }

    public decimal? ItemCube { get; set; }

    public decimal? Length { get; set; }

    public decimal? Width { get; set; }

    public decimal? Height { get; set; }

    public int? ReorderPoint { get; set; }

    public bool RequireLotNumber { get; set; }

    public bool RequireSerialNumber { get; set; }

    public int? CellMaxQuantity { get; set; }

    /// <summary>
    /// Location, dedicated-location, zone and putaway-zone values are plain strings; PutawayZone is
    /// text here, not the int used in LegacyAllOrderManagerViewItem.
    /// </summary>
    public string? LocName { get; set; }
    public string? DedicatedLocations { get; set; }
    public bool RequireProductionDate { get; set; }
    public int? PickfaceMaxQuantity { get; set; }
    public int? PickfaceMinQuantity { get; set; }
    public bool EnableRestock { get; set; }
    public int? CaseQuantity { get; set; }

    public string? MasterItemNumber { get; set; }
    public int? AreaMaxQuantity { get; set; }
    public int? AreaMinQuantity { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }

    public string? Zone { get; set; }
    public string? PutawayZone { get; set; }

    /// <summary>
    /// Returns a string of names of 'AssignedCell' records associated with a 'ProductZone' record associated with a 'Item' record
    /// </summary>
    public string? ItemZones { get; set; }

    public string? ItemAliases { get; set; }

    /// <summary>
    /// Reflects the value of the IsActive field of the Item entity
    /// </summary>
    public bool IsActive { get; set; }

    public decimal? UnitCost { get; set; }

    public decimal? MsrpValue { get; set; }

    /// <summary>
    /// A non-nullable int, and the only stock quantity this shape carries.
    /// </summary>
    public int OnHandInventoryQty { get; set; }

    public int TotalCycleCountTasks { get; set; }

    public DateTime? LastCycleCountDateTime { get; set; }
}
