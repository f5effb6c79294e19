/*
 * Describes inventory at one location: its zone, pick sequence, type, quantity and lot, plus the
 * lots available there.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyReplenLocOverrideInventory
{
    public Int32 Id { get; set; } 
    public Int32? LocationId { get; set; }
    public String LocationName { get; set; } =String.Empty;
    public String LocZone { get; set; } = String.Empty;
    public Int32 LocationPickSeq { get; set; }
    public Int32 LocType { get; set; }
    public Int32 LocQty { get; set; }
    /// <summary>
    /// Dates are kept as strings that default to empty, so no date parsing happens in this type.
    /// </summary>
    public String CreatedDate { get; set; }=String.Empty; 
    public String LotNumber { get; set; } = String.Empty;
    public String LotExpirationDate { get; set; } = String.Empty;
    public IEnumerable<LegacyReplenServiceLot> AvailableLots { get; set; } = Array.Empty<LegacyReplenServiceLot>();
}
