using ErrorOr;
using CYNOTIA.Mgr.Services.SalesOrders.Update.Models;

namespace CYNOTIA.Mgr.Services.SalesOrders.Update;

/// <summary>
/// Partial update of the sales order header (<c>SalesOrder</c> root only; identity fields like order number and customer cannot be changed).
/// </summary>
public interface ISalesOrderUpdateService
{
    /// <summary>
    /// The ids overload keys on the record Guid; the names overload keys on order number plus
    /// client.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAsync(Guid orderRecordId, UpdateSalesOrderWithIds data, UpdateSalesOrderConfig config, string? updatedBy);
    Task<ErrorOr<Success>> UpdateAsync(string orderNumber, string client, UpdateSalesOrderWithNames data, UpdateSalesOrderConfig config, string? updatedBy);

    /// <summary>
    /// providedFields tells a field that was left out apart from one set to null, so only the
    /// listed fields change.
    /// </summary>
    Task<ErrorOr<Success>> PatchAsync(string orderNumber, string client, PatchSalesOrder data, HashSet<string> providedFields);
}
