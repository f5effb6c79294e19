/*
 * Carries one inventory row as a flat get/set shape with no behavior. It joins item master data
 * (numbers, category, weight and cube, lot/serial/production-date requirements, replenishment
 * limits) with its location (coordinates, zones, sequences) and with stock quantities, costs and
 * cycle-count history. The imported namespace supplies the LocationType and CycleCountStatus
 * enums.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

public class InventoriesView
{
    /// <summary>
    /// Id is the only required key. Item, location, facility and zone ids are all nullable, so a
    /// row may lack any of them.
    /// </summary>
    public int Id { get; set; }
    public int? ItemMasterId { get; set; }
    public string? ItemNumber { get; set; }
    public string? MasterItemNumber { get; set; }
    public string? ItemDescription { get; set; }
    public string? Category { get; set; }
    public string? SubCategory { get; set; }
    public decimal? ItemWeight { get; set; }
    public decimal? ItemCube { get; set; }
    public int? CaseQty { get; set; }
    public bool RequireLotNumber { get; set; }
    public bool RequireSerialNumber { get; set; }
    public bool RequireProductionDate { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public int? HomeLocationId { get; set; }
    public string? HomeLocation { get; set; }
    public string? ItemPutawayZone { get; set; }
    public bool ItemReplenishment { get; set; }
    public int? PickfaceMinQuantity { get; set; }
    public int? PickfaceMaxQuantity { get; set; }
    public int? FacilityMinQuantity { get; set; }
    public int? FacilityMaxQuantity { get; set; }
    public int? CellMaxQuantity { get; set; }
    public int? LocationId { get; set; }
    public string? LocationName { get; set; }
    public string? LocationDisplayName { get; set; }
    /// <summary>
    /// LocType holds the enum value, while LocationType below is a separate string; nothing here
    /// derives one from the other.
    /// </summary>
    public LocationType LocType { get; set; }
    public string? LocationType { get; set; }
    public int? Row { get; set; }
    public int? Bay { get; set; }
    public int? Tier { get; set; }
    public int? Slot { get; set; }
    public string? Group { get; set; }
    /// <summary>
    /// FacilityId is a Guid, while location, zone, putaway zone and user ids are ints.
    /// </summary>
    public Guid? FacilityId { get; set; }
    public string? FacilityName { get; set; }
    public int? ZoneId { get; set; }
    public string? LocationZone { get; set; }
    public int? PutawayZoneId { get; set; }
    public string? LocationPutawayZone { get; set; }
    /// <summary>
    /// The three sequences and PickLast are non-nullable, so readers get a value without a null
    /// check.
    /// </summary>
    public int PickSequence { get; set; }
    public int AllocationSequence { get; set; }
    public int PutawaySequence { get; set; }
    public bool PickLast { get; set; }
    public CycleCountStatus CycleCountStatus { get; set; }
    /// <summary>
    /// Quantity and AllocatedQty are whole numbers, while their case counterparts are decimal, so a
    /// value such as 2.5 cases fits. Neither is computed here from CaseQty.
    /// </summary>
    public int? Quantity { get; set; }
    public decimal? CaseQuantity { get; set; }
    public int? AllocatedQty { get; set; }
    public decimal? AllocatedCaseQty { get; set; }
    public string? Lot { get; set; }
    public DateTime? LotExpiration { get; set; }
    public string? SerialNumber { get; set; }
    public decimal? UnitCost { get; set; }
    public decimal? MsrpValue { get; set; }
    /// <summary>
    /// Taken as supplied; no code here multiplies a quantity by UnitCost or MsrpValue.
    /// </summary>
    public decimal? InventoryValue { get; set; }
    public DateTime? CreateDateTime { get; set; }
    public int? UserId { get; set; }
    public string? UserName { get; set; }
    public DateTime? UpdatedDateTime { get; set; }
    public DateTime? LastCycleCountDateTime { get; set; }
    public int? LastCycleCountUserId { get; set; }
    public string? LastCycleCountUserName { get; set; }
}
