using ErrorOr;
using CYNOTIA.Mgr.Services.PickTickets.Core.Models;

namespace CYNOTIA.Mgr.Services.PickTickets.Core;

/// <summary>
/// Core service for pick ticket management operations including lifecycle, status changes,
/// device/cart assignments, and deletion.
/// </summary>
public interface IPickTicketService
{
    /// <summary>
    /// Checks if a pick ticket exists by number.
    /// </summary>
    Task<ErrorOr<bool>> PickTicketExistsAsync(string pickTicketNumber);

    /// <summary>
    /// Completes a pick ticket. Sets status to Completed and clears packing assignment.
    /// </summary>
    Task<ErrorOr<Success>> CompletePickTicketAsync(Guid pickTicketId, string updatedBy);

    /// <summary>
    /// Puts a pick ticket on hold.
    /// </summary>
    Task<ErrorOr<Success>> HoldAsync(Guid pickTicketId, string updatedBy);

    /// <summary>
    /// Puts multiple pick tickets on hold in a single batch operation. Skips tickets not in a valid state.
    /// </summary>
    Task<ErrorOr<IReadOnlyList<Guid>>> HoldAsync(IReadOnlyList<Guid> pickTicketIds, string updatedBy);

    /// <summary>
    /// Releases a pick ticket from hold.
    /// </summary>
    Task<ErrorOr<Success>> ReleaseAsync(Guid pickTicketId, string updatedBy);

    /// <summary>
    /// Releases multiple pick tickets from hold in a single batch operation. Skips tickets not in Hold status.
    /// </summary>
    Task<ErrorOr<IReadOnlyList<Guid>>> ReleaseAsync(IReadOnlyList<Guid> pickTicketIds, string updatedBy);

    /// <summary>
    /// Changes the sequence number of a pick ticket.
    /// </summary>
    Task<ErrorOr<Success>> ChangeSequenceAsync(Guid pickTicketId, int sequence);

    /// <summary>
    /// Sets the picking process.
    /// </summary>
    Task<ErrorOr<Success>> SetPickingProcessAsync(Guid pickTicketId, Guid pickingProcessId, string updatedBy);

    /// <summary>
    /// Sets the allocation process.
    /// </summary>
    Task<ErrorOr<Success>> SetAllocationProcessAsync(Guid pickTicketId, Guid allocationProcessId, string updatedBy);

    /// <summary>Sets the internal notes.</summary>
    Task<ErrorOr<Success>> SetNoteAsync(Guid pickTicketId, string notes);

    /// <summary>Sets a custom field value.</summary>
    Task<ErrorOr<Success>> SetCustomFieldAsync(Guid pickTicketId, string value, string customField);

    /// <summary>Clears a custom field value.</summary>
    Task<ErrorOr<Success>> ClearCustomFieldAsync(Guid pickTicketId, string customField);

    /// <summary>Removes a pick ticket from its batch.</summary>
    Task<ErrorOr<Success>> RemoveFromBatchAsync(Guid pickTicketId, string updatedBy);

    /// <summary>Resets all picks for a pick ticket.</summary>
    Task<ErrorOr<Success>> ResetPicksAsync(Guid pickTicketId, string updatedBy, bool resetPacks = false);

    /// <summary>Stages picks to a cart.</summary>
    Task<ErrorOr<Success>> StagePicksToCartAsync(Guid pickTicketId, int cartId, bool removeFromBatch, string updatedBy);

    /// <summary>Unpicks to a specific location.</summary>
    Task<ErrorOr<Success>> UnpickToLocationAsync(
        Guid pickTicketId, bool removeFromBatch, int locationId, bool allocateOrder, string updatedBy);

    /// <summary>Assigns a pick ticket to a device.</summary>
    Task<ErrorOr<Success>> AssignToDeviceAsync(Guid pickTicketId, int deviceId);

    /// <summary>Removes device assignment.</summary>
    Task<ErrorOr<Success>> RemoveFromDeviceAsync(Guid pickTicketId, bool allowIfBatched = false);

    /// <summary>Assigns a pick ticket to a cart type.</summary>
    Task<ErrorOr<Success>> AssignToCartTypeAsync(Guid pickTicketId, int cartTypeId);

    /// <summary>Removes cart type assignment.</summary>
    Task<ErrorOr<Success>> RemoveCartTypeAsync(Guid pickTicketId);

    /// <summary>Changes the facility, updating all lines and reassigning orders.</summary>
    Task<ErrorOr<Success>> ChangeFacilityAsync(Guid pickTicketId, Guid newFacilityId, string updatedBy);

    /// <summary>Merges pick tickets identified by names.</summary>
    Task<ErrorOr<Success>> MergePickTicketsAsync(MergePickTicketsWithNames data, string updatedBy);

    /// <summary>Merges pick tickets identified by IDs.</summary>
    Task<ErrorOr<Success>> MergePickTicketsAsync(MergePickTicketsWithIds data, string updatedBy);

    /// <summary>
    /// Splits a pick ticket by moving unknown items to a new pick ticket.
    /// </summary>
    /// <param name="pickTicketId">The ID of the pick ticket to split.</param>
    /// <param name="updatedBy">The user making the change.</param>
    /// <param name="itemMasterIds">Optional specific item IDs to move. If null, moves all unknown items.</param>
    /// <returns>Result indicating success or failure.</returns>
    Task<ErrorOr<Success>> SplitByUnknownLinesAsync(
        Guid pickTicketId,
        string updatedBy,
        IReadOnlyList<int>? itemMasterIds = null);

    /// <summary>Deletes a pick ticket.</summary>
    Task<ErrorOr<Success>> DeleteAsync(Guid pickTicketId, string? deletedBy = null);

    /// <summary>Deletes multiple pick tickets.</summary>
    Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> pickTicketIds, string? deletedBy = null);

    /// <summary>Deletes a single pick ticket line.</summary>
    Task<ErrorOr<Success>> DeleteLineAsync(Guid pickTicketLineId, string? deletedBy = null);

    /// <summary>
    /// Recalculates all PickTicketLineStatusIds and the pick ticket status for a pick ticket.
    /// This should be called when a batch is created or modified to ensure all lines show the correct status
    /// (e.g., Hard Reserved vs Open).
    /// </summary>
    /// <param name="pickTicketId">The pick ticket ID.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> RecalculateAllStatusesAsync(Guid pickTicketId);

    /// <summary>
    /// Recalculates all PickTicketLineStatusIds and the pick ticket status for multiple pick tickets.
    /// This is more efficient than calling <see cref="RecalculateAllStatusesAsync"/> in a loop
    /// because it loads all pick tickets in a single query and saves all changes in one operation.
    /// </summary>
    /// <param name="pickTicketIds">The collection of pick ticket IDs.</param>
    /// <returns>Success or an error.</returns>
    Task<ErrorOr<Success>> RecalculateAllStatusesForPickTicketsAsync(IEnumerable<Guid> pickTicketIds);

    /// <summary>
    /// Removes a pick ticket from its batch without clearing picks, cart assignment, or device assignment.
    /// </summary>
    Task<ErrorOr<Success>> RemoveFromBatchWithPicksIntact(Guid pickTicketId, string updatedBy);
}
