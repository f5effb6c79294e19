namespace CYNOTIA.Mgr.Services.SalesOrders.Core.Models;

/// <summary>
/// Line fields shared by create and update. A null LineNumber is numbered by the service when the
/// create config asks for it (AutoGenerateLineNumbersOnNull), and left unchanged on update.
/// </summary>
public class AddOrUpdateSalesOrderLineBase
{
    public int? LineNumber { get; set; }
    public int Quantity { get; set; }
    public string? Notes { get; set; }
    public string? ExternalId { get; set; }
    public string? BgColor { get; set; }
    public string? FgColor { get; set; }

    /// <summary>
    /// Only for items whose fulfillment type is KitConfigurable.
    /// </summary>
    public Guid? KitConfigurationId { get; set; }
}
