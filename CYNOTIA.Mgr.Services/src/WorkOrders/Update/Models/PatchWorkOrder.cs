namespace CYNOTIA.Mgr.Services.WorkOrders.Update.Models;

/// <summary>
/// Fields a partial update may change (see WorkOrderPatchConfiguration); only those named in
/// providedFields are applied.
/// </summary>
public class PatchWorkOrder
{
    public int Sequence { get; set; }
    public string? Notes { get; set; }
    public string? ExternalId { get; set; }
    public string? ExternalSystem { get; set; }
    public string? Barcode { get; set; }
    public DateTime? PlacedDateTime { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public DateTime? CustomField5 { get; set; }
}
