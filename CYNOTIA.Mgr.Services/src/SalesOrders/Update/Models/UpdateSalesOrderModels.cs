using CYNOTIA.Mgr.Services.SalesOrders.Core.Models;

namespace CYNOTIA.Mgr.Services.SalesOrders.Update.Models;

/// <summary>
/// Full update of the sales order header: every header field is overwritten, so a value left null
/// clears it. The order number and client can't be changed.
/// </summary>
public class UpdateSalesOrderWithIds : AddOrUpdateSalesOrderBase
{
    public Guid? OrderProcessId { get; set; }
}

/// <summary>
/// Same update with the order process given by name.
/// </summary>
public class UpdateSalesOrderWithNames : AddOrUpdateSalesOrderBase
{
    public string? OrderProcess { get; set; }
}

/// <summary>
/// No options yet; kept so the update signature matches the create one.
/// </summary>
public class UpdateSalesOrderConfig
{
}

/// <summary>
/// Update of a custom (charge) line: the line fields plus its description and per-unit amount. A
/// null Amount or Currency keeps the stored value.
/// </summary>
public class UpdateCustomOrderLine : AddOrUpdateSalesOrderLineBase
{
    public UpdateCustomOrderLine()
    {
        Description = string.Empty;
    }

    public string Description { get; set; }
    public decimal? Amount { get; set; }
    public string? Currency { get; set; }
}
