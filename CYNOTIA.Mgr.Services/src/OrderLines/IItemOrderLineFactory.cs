/*
 * Declares an asynchronous builder that turns an item, order id, line number and quantity into an
 * ItemOrderLine, or returns errors.
 */
using ErrorOr;

using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.OrderLines;

public interface IItemOrderLineFactory
{
    Task<ErrorOr<ItemOrderLine>> BuildAsync(
        ItemMaster parent,
        Guid orderId,
        int lineNumber,
        int quantity,
        BuildItemOrderLineOptions options,
        CancellationToken cancellationToken = default);
}
