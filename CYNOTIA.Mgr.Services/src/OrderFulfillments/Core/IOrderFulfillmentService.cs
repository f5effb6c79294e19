/*
 * Declares the fulfillment operations that callers keep using once a fulfillment exists. They
 * cover status changes, sequence, notes, custom fields, pack reset, merges, deletion and status
 * recalculation. Fulfillments are keyed by Guid, and existence is checked by fulfillment number.
 */
using ErrorOr;

using CYNOTIA.Mgr.Services.OrderFulfillments.Core.Models;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Core;

public interface IOrderFulfillmentService
{
    /// <summary>
    /// The bool is wrapped in ErrorOr, so "false" is kept apart from a failed lookup.
    /// </summary>
    Task<ErrorOr<bool>> FulfillmentExistsAsync(string fulfillmentNumber);

    // Status Management
    Task<ErrorOr<Success>> CompleteFulfillmentAsync(Guid fulfillmentId, string updatedBy);
    Task<ErrorOr<Success>> HoldAsync(Guid fulfillmentId, string updatedBy);
    Task<ErrorOr<Success>> ReleaseAsync(Guid fulfillmentId, string updatedBy);

    // Order Management
    Task<ErrorOr<Success>> ChangeSequenceAsync(Guid fulfillmentId, int sequence);
    Task<ErrorOr<Success>> SetNoteAsync(Guid fulfillmentId, string notes);
    /// <summary>
    /// The value comes before the custom field name here. ClearCustomFieldAsync takes only the
    /// field name.
    /// </summary>
    Task<ErrorOr<Success>> SetCustomFieldAsync(Guid fulfillmentId, string value, string customField);
    Task<ErrorOr<Success>> ClearCustomFieldAsync(Guid fulfillmentId, string customField);

    // Pack Management
    Task<ErrorOr<Success>> ResetPacksAsync(Guid fulfillmentId, string updatedBy);

    // Merge
    Task<ErrorOr<Success>> MergeFulfillmentsAsync(MergeFulfillmentsWithNames data, string updatedBy);
    Task<ErrorOr<Success>> MergeFulfillmentsAsync(MergeFulfillmentsWithIds data, string updatedBy);

    // Deletion
    Task<ErrorOr<Success>> DeleteAsync(Guid fulfillmentId, string? deletedBy = null);
    Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> fulfillmentIds, string? deletedBy = null);

    // Status Recalc
    Task<ErrorOr<Success>> RecalculateAllStatusesAsync(Guid fulfillmentId);
    /// <summary>
    /// This is the batch form of RecalculateAllStatusesAsync, taking many fulfillment ids.
    /// </summary>
    Task<ErrorOr<Success>> RecalculateAllStatusesForFulfillmentsAsync(IEnumerable<Guid> fulfillmentIds);
}
