namespace CYNOTIA.Mgr.Services.SalesOrders.Update.Models;

/// <summary>
/// Fields a partial update may change (see SalesOrderPatchConfiguration); only those named in
/// providedFields are applied.
/// </summary>
public class PatchSalesOrder
{
    public int Sequence { get; set; }
    public string? Notes { get; set; }
    public string? ExternalId { get; set; }
    public string? ExternalSystem { get; set; }
    public string? SalesChannel { get; set; }
    public string? Brand { get; set; }
    public string? GiftMessage { get; set; }
    public string? Barcode { get; set; }
    public DateTime? PlacedDateTime { get; set; }
    public DateTime? ShipByDateTime { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public DateTime? CustomField5 { get; set; }
}
