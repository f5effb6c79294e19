using ErrorOr;
using CYNOTIA.Mgr.Services.SalesOrders.Create.Models;

namespace CYNOTIA.Mgr.Services.SalesOrders.Create;

/// <summary>
/// Sales order creation and bulk creation: Create (ids/names), CreateLine (ids/names), supporting context payloads.
/// </summary>
public interface ISalesOrderCreateService
{
    /// <summary>
    /// The ids and names overloads both return the new order's Guid.
    /// </summary>
    Task<ErrorOr<Guid>> CreateAsync(CreateSalesOrderWithIds data, CreateSalesOrderConfig config, string? createdBy);
    Task<ErrorOr<Guid>> CreateAsync(CreateSalesOrderWithNames data, CreateSalesOrderConfig config, string? createdBy);

    /// <summary>
    /// Returns a collection, so a single request can create more than one line id.
    /// </summary>
    Task<ErrorOr<IEnumerable<Guid>>> CreateLineAsync(Guid orderId, CreateSalesOrderLineWithIds dataLine, string? createdBy);
    /// <summary>
    /// The name-based overload finds the order by number and client, not by Guid.
    /// </summary>
    Task<ErrorOr<IEnumerable<Guid>>> CreateLineAsync(string orderNumber, string client, CreateSalesOrderLineWithNames dataLine, string? createdBy);
}
