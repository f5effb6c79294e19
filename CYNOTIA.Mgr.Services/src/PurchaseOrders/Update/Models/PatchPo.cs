/*
 * Holds the purchase order header fields a partial update may carry.
 * PatchPoUpdateService.PatchAsync applies only the properties named in its providedFields set, so
 * a non-nullable property left unset here is ignored unless it is named there.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Update.Models;

public class PatchPo
{
    public PoHeaderStatus Status { get; set; }
    public PoHeaderType PoType { get; set; }
    public bool BlindPo { get; set; }
    public string? BolNumber { get; set; }
    public string? VendorName { get; set; }
    public string? ClientPoNumber { get; set; }
    public string? ExternalId { get; set; }
    public DateTime? ExpectedDateTime { get; set; }
    public Guid? FacilityId { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public DateTime? CustomField5 { get; set; }
}
