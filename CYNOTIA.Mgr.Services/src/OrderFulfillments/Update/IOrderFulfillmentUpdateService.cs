/*
 * Declares fulfillment updates: a metadata update, a full update keyed by number or by Guid, and a
 * patch by number.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.OrderFulfillments.Update.Models;
namespace CYNOTIA.Mgr.Services.OrderFulfillments.Update;

public interface IOrderFulfillmentUpdateService
{
    /// <summary>
    /// The metadata update takes no separate identifier or config, unlike UpdateAsync.
    /// </summary>
    Task<ErrorOr<Success>> UpdateMetadataAsync(UpdateOrderFulfillmentMetadata data, string updatedBy);
    Task<ErrorOr<Success>> UpdateAsync(string fulfillmentNumber, UpdateOrderFulfillmentWithNames data, UpdateOrderFulfillmentConfig config, string updatedBy);
    Task<ErrorOr<Success>> UpdateAsync(Guid fulfillmentId, UpdateOrderFulfillmentWithIds data, UpdateOrderFulfillmentConfig config, string updatedBy);

    /// <summary>
    /// The patch takes a set of field-name strings and no updating user.
    /// </summary>
    Task<ErrorOr<Success>> PatchAsync(string fulfillmentNumber, PatchFulfillment data, HashSet<string> providedFields);
}
