/*
 * Flattens one inventory record into a single row of plain properties covering quantities, item,
 * location, replenishment settings, dimensions, lots, cost and custom fields. It holds no logic,
 * so every value, including ones such as cube or available quantity, comes from whoever fills it.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyInventoryDisplay
{

    public Int32 Id { get; set; }
    public Int32 Quantity { get; set; }
    /// <summary>
    /// Case quantities are Decimal while unit quantities are Int32, so a case count can hold a
    /// fraction.
    /// </summary>
    public Decimal CaseQuantity { get; set; }
    public Int32 OldQuantity { get; set; }
    public Decimal OldCaseQuantity { get; set; }
    public Int32 AllocatedQuantity { get; set; }
    public Decimal AllocatedCaseQuantity { get; set; }
    /// <summary>
    /// These three timestamps are non-nullable, so an unset one reads as DateTime.MinValue, unlike
    /// the nullable LastCycleCountDate.
    /// </summary>
    public DateTime CreateDateTime { get; set; }
    public DateTime UpdatedDateTime { get; set; }
    public DateTime LastPickedDateTime { get; set; }
    public String User { get; set; }
    /// <summary>
    /// Item and Location hold text, while ItemId and LocationId carry the numeric keys beside them.
    /// </summary>
    public String Item { get; set; }
    public Int32 ItemId { get; set; }
    public String ItemDescription { get; set; }
    public String Category { get; set; }
    public String Subcategory { get; set; }
    public String Department { get; set; }
    public String Location { get; set; }
    public String LocationDisplay { get; set; }
    public Int32 LocationId { get; set; }
    public String LocType { get; set; }
    public String LocZone { get; set; }
    public String LocArea { get; set; }
    public String LocGroup { get; set; }
    public String LocPutawayZone { get; set; }
    public String CycleCount { get; set; }
    public String CycleCountUser { get; set; }
    public DateTime? LastCycleCountDate { get; set; }
    public Int32 PickSeq { get; set; }
    public Int32 AllocSeq { get; set; }
    public Int32 PutawaySeq { get; set; }
    public Boolean PickLast { get; set; }
    public Boolean LocEnableReplenish { get; set; }
    public Boolean ReqLot { get; set; }
    public Boolean ReqSerial { get; set; }
    public Boolean ReqProdDate { get; set; }
    public String HomeLoc { get; set; }
    public String ZoneRestrictions { get; set; }
    public String ItemPutawayZone { get; set; }
    public String MasterItem { get; set; }
    public Boolean ItemEnableReplenish { get; set; }
    public Int32 ReplenishQty { get; set; }
    public Int32 MinQty { get; set; }
    public Int32 ReplenishQtyM { get; set; }
    public Int32 MinQtyM { get; set; }
    public Decimal Weight { get; set; }
    public Decimal Length { get; set; }
    public Decimal Width { get; set; }
    public Decimal Height { get; set; }
    public String HTSCode { get; set; }
    public String CountryOfOrigin { get; set; }
    public Decimal EachUnitCost { get; set; }
    public Decimal Cube { get; set; }
    public Int32 CaseQty { get; set; }
    public String CustomField1 { get; set; }
    public String CustomField2 { get; set; }
    public String CustomField3 { get; set; }
    public String CustomField4 { get; set; }
    /// <summary>
    /// Lots and LotExpirations are plain strings rather than collections.
    /// </summary>
    public String Lots { get; set; }
    public String LotExpirations { get; set; }
    public String BarcodeField { get; set; }
    /// <summary>
    /// CommittedQuantity and AvailableQuantity are nullable, unlike HoldQuantity, so null can mean
    /// no value was supplied rather than 0.
    /// </summary>
    public Int32? CommittedQuantity { get; set; }
    public Int32 HoldQuantity { get; set; }
    public Int32? AvailableQuantity { get; set; }
    public Decimal InventoryCost { get; set; }
    /// <summary>
    /// Value is Int32, so unlike the Decimal cost fields it holds only whole numbers.
    /// </summary>
    public Int32 Value { get; set; }
    public String PickZone { get; set; }
    public Int32? ExpectedQty { get; set; }
    public Int32? ReceivedQty { get; set; }
    public Int32? PutawayQty { get; set; }
}
