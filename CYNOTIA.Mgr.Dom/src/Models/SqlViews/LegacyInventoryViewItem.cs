/*
 * Carries one legacy inventory row as a flat get/set shape. The row combines item master fields,
 * location data with ROW/BAY/TIER/SLOT coordinates and area, stock and allocation quantities, lot
 * data, costs and cycle-count history. Compared with InventoriesView, it uses area min/max instead
 * of facility limits and has no serial number or facility fields. The imported enums type LocType
 * and CycleCountStatus.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

public class LegacyInventoryViewItem
{
    public int Id { get; set; }

    public string? ItemNumber { get; set; }
    public int? ItemMasterId { get; set; }
    public string? ItemDescription { get; set; }
    public string? Category { get; set; }
    public string? SubCategory { get; set; }
    
    public int? LocationId { get; set; }
    public string? LocationName { get; set; }
    public string? LocationDisplayName { get; set; }
    /// <summary>
    /// EaQuantity is a whole number while CaseQuantity is decimal, so fractional cases fit; both
    /// may be null.
    /// </summary>
    public int? EaQuantity { get; set; }
    public decimal? CaseQuantity { get; set; }
    public DateTime? CreateDateTime { get; set; }
    public int? UserId { get; set; }
    public string? UserName { get; set; }
    public DateTime? UpdatedDateTime { get; set; }
    public int? ZoneId { get; set; }
    public string? LocationZone { get; set; }
    public int? PutawayZoneId { get; set; }
    public string? LocationPutawayZone { get; set; }
    /// <summary>
    /// Non-nullable, so every row carries a cycle-count status even when no count has happened.
    /// </summary>
    public CycleCountStatus CycleCountStatus { get; set; }
    public int PickSequence { get; set; }
    public int AllocationSequence { get; set; }
    public int PutawaySequence { get; set; }
    public bool PickLast { get; set; }
    public string? Group { get; set; }
    public DateTime? LastCycleCountDateTime { get; set; }
    public int? LastCycleCountUserId { get; set; }
    public string? LastCycleCountUserName { get; set; }
    public int? AreaId { get; set; }
    public string? AreaName { get; set; }
    
    public bool RequireLotNumber { get; set; }
    public bool RequireSerialNumber { get; set; }
    public bool RequireProductionDate { get; set; }
    public int? HomeLocationId { get; set; }
    public string? HomeLocation { get; set; }
    public string? ItemPutawayZone { get; set; }

    public bool ItemReplenishment { get; set; }

    public int? PickfaceMaxQuantity { get; set; }

    public int? PickfaceMinQuantity { get; set; }

    /// <summary>
    /// Area min and max stand where InventoriesView has FacilityMinQuantity and
    /// FacilityMaxQuantity.
    /// </summary>
    public int? AreaMaxQuantity { get; set; }

    public int? AreaMinQuantity { get; set; }

    public int? CellMaxQuantity { get; set; }

    public decimal? ItemWeight { get; set; }

    public decimal? ItemCube { get; set; }
    public int? CaseQty { get; set; }

    public string? MasterItemNumber { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }

    /// <summary>
    /// LocType holds the enum, while LocationType is a separate string; nothing here keeps them
    /// consistent.
    /// </summary>
    public LocationType LocType { get; set; }

    public string? LocationType { get; set; }
    /// <summary>
    /// AllocatedQty is decimal here but int in InventoriesView, so moving a value from this class
    /// to that one needs an explicit conversion.
    /// </summary>
    public decimal? AllocatedQty { get; set; }
    public decimal? AllocatedCaseQty { get; set; }
    /// <summary>
    /// These differ only in casing from InventoriesView's Row, Bay, Tier and Slot.
    /// </summary>
    public int? ROW { get; set; }
    public int? BAY { get; set; }
    public int? TIER { get; set; }
    public int? SLOT { get; set; }

    /// <summary>
    /// See also: OrderPick.LotNumber
    /// </summary>
    public string? Lot { get; set; }

    /// <summary>
    /// See also: OrderPick.ProdDate
    /// </summary>
    public DateTime? LotExpiration { get; set; }

    /// <summary>
    /// InventoryValue is read as supplied; nothing here derives it from UnitCost or the quantities.
    /// </summary>
    public decimal? UnitCost { get; set; }
    public decimal? MsrpValue { get; set; }
    public decimal? InventoryValue { get; set; }
    
}
