namespace CYNOTIA.Mgr.Services.SalesOrders.Core.Models;

/// <summary>
/// Header fields of a sales order shared by create and update; the order number, client, process
/// and lines are added by the create and update models.
/// </summary>
public class AddOrUpdateSalesOrderBase
{
    public int Sequence { get; set; }
    public string? Notes { get; set; }
    public string? ClientOrderNumber { get; set; }
    public string? ExternalId { get; set; }
    public string? ExternalSystem { get; set; }
    public string? Barcode { get; set; }
    public string? SalesChannel { get; set; }
    public string? Brand { get; set; }
    public string? GiftMessage { get; set; }
    public DateTime? PlacedDateTime { get; set; }
    public DateTime? ShipByDateTime { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public DateTime? CustomField5 { get; set; }
}
