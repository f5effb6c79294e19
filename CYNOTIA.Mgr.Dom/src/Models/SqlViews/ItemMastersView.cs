/*
 * Carries one item-master row as plain get/set properties with no logic or validation. The row
 * holds identifiers, descriptive fields, dimensions and lot/serial/production-date flags. It also
 * holds home location and zone assignments, restock and pickface limits, costs, stock totals,
 * cycle-count data, tags and bundle data.
 */
namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

public class ItemMastersView
{
    public int Id { get; set; }
    public string? ItemNumber { get; set; }
    public string? MasterItemNumber { get; set; }
    public string? ItemDescription { get; set; }
    public string? Category { get; set; }
    public string? SubCategory { get; set; }
    public string? Department { get; set; }
    /// <summary>
    /// Lists such as aliases, dedicated locations and bundle items arrive already flattened into
    /// one string; only Tags documents its comma separator.
    /// </summary>
    public string? ItemAliases { get; set; }
    public bool IsActive { get; set; }
    public string? FulfillmentTypeName { get; set; }
    public decimal? ItemWeight { get; set; }
    public decimal? ItemCube { get; set; }
    public decimal? Length { get; set; }
    public decimal? Width { get; set; }
    public decimal? Height { get; set; }
    public int? CaseQuantity { get; set; }
    public string? ImageUrl { get; set; }
    public bool RequireLotNumber { get; set; }
    public bool RequireSerialNumber { get; set; }
    public bool RequireProductionDate { get; set; }
    public int? HomeLocationId { get; set; }
    public string? HomeLocationName { get; set; }
    public int? ReplenishmentZoneId { get; set; }
    public string? ReplenishmentZoneName { get; set; }
    public int? PutawayZoneId { get; set; }
    public string? PutawayZoneName { get; set; }
    public string? DedicatedLocations { get; set; }
    public bool EnableRestock { get; set; }
    public int? ReorderPoint { get; set; }
    public int? PickfaceMinQuantity { get; set; }
    public int? PickfaceMaxQuantity { get; set; }
    /// <summary>
    /// Facility min and max are non-nullable here, while pickface and cell limits stay nullable;
    /// InventoriesView declares all of them nullable.
    /// </summary>
    public int FacilityMinQuantity { get; set; }
    public int FacilityMaxQuantity { get; set; }
    public int? CellMaxQuantity { get; set; }
    public decimal? UnitCost { get; set; }
    public decimal? MsrpValue { get; set; }
    /// <summary>
    /// Four separate integer totals supplied by the source; no property computes one from another.
    /// </summary>
    public int OnHandQty { get; set; }
    public int HeldQty { get; set; }
    public int CommittedQty { get; set; }
    public int AvailableQty { get; set; }
    public int TotalCycleCountTasks { get; set; }
    public DateTime? LastCycleCountDateTime { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    /// <summary>
    /// Comma separated list of tags
    /// </summary>
    public string? Tags { get; set; }
    /// <summary>
    /// UniqueItemCount is an int, but TotalItemCount is decimal, so the total may be fractional.
    /// </summary>
    public int? UniqueItemCount { get; set; }
    public decimal? TotalItemCount { get; set; }
    public string? BundleItemList { get; set; }
}
