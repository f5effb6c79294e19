namespace CYNOTIA.Mgr.Services.Shared.Models;

/// <summary>
/// One packed line of a shipping package; mirrors the stored ShippingPackageItem fields.
/// </summary>
public class AddOrUpdateShippingPackageItem
{
    public int Quantity { get; set; }
    public string? SerialNumber { get; set; }
    public string? LotNumber { get; set; }
    public Guid FulfillableConsolidationLineId { get; set; }
}
