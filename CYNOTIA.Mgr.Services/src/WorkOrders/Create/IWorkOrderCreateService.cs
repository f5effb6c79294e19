/*
 * Declares work order creation, keyed either by ids or by names, plus adding a line to an existing
 * order.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.WorkOrders.Create.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Create;

public interface IWorkOrderCreateService
{
    Task<ErrorOr<Guid>> CreateAsync(CreateWorkOrderWithIds data, CreateWorkOrderConfig config, string createdBy);
    Task<ErrorOr<Guid>> CreateAsync(CreateWorkOrderWithNames data, CreateWorkOrderConfig config, string createdBy);
    /// <summary>
    /// A single line input returns a collection of Guids, so one call can report several ids.
    /// </summary>
    Task<ErrorOr<IEnumerable<Guid>>> CreateLineAsync(Guid orderId, CreateWorkOrderLineWithIds dataLine, string createdBy);
    /// <summary>
    /// The names-based overload finds the order by order number and client rather than by Guid.
    /// </summary>
    Task<ErrorOr<IEnumerable<Guid>>> CreateLineAsync(string orderNumber, string client, CreateWorkOrderLineWithNames dataLine, string createdBy);
}
