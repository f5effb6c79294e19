/*
 * Declares fulfillment creation from id-based or name-based input with a config and the creating
 * user. It returns the new fulfillment's Guid.
 */
using ErrorOr;

using CYNOTIA.Mgr.Services.OrderFulfillments.Create.Models;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Create;

public interface IOrderFulfillmentCreateService
{
    Task<ErrorOr<Guid>> CreateAsync(CreateOrderFulfillmentWithIds data, CreateOrderFulfillmentConfig config, string createdBy);
    Task<ErrorOr<Guid>> CreateAsync(CreateOrderFulfillmentWithNames data, CreateOrderFulfillmentConfig config, string createdBy);

}
