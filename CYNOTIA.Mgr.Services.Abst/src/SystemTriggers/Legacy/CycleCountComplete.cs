/*
 * Legacy cycle count record naming the user, device, location and item involved, together with the
 * old and new quantities.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;

public class CycleCountComplete
{
    /// <summary>
    /// No property has an initializer, so each string is null and each enum or int is zero until
    /// the producer sets it.
    /// </summary>
    public string User { get; set; }
    public string UserExternalId { get; set; }
    public string Device { get; set; }
    public string Location { get; set; }
    public LocationType LocationType { get; set; }
    public string LocationPickZone { get; set; }
    public string ItemNumber { get; set; }
    public string ItemDescription { get; set; }
    public string ItemExternalId { get; set; }
    /// <summary>
    /// NewQuantity minus OldQuantity gives the adjustment; for example, 12 - 15 = -3.
    /// </summary>
    public int OldQuantity { get; set; }
    public int NewQuantity { get; set; }
    public UOM UOM { get; set; }
    public string Lot { get; set; }
    public string Area { get; set; }
    public string CustomField1 { get; set; }
    public string CustomField2 { get; set; }
    public string CustomField3 { get; set; }
    public string CustomField4 { get; set; }
    public string ClientCode { get; set; }
}
