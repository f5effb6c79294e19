/*
 * Declares the picking workflow: finding carts, assigning pick tickets or batches, querying what
 * is assigned, overriding pick locations, completing, shorting, splitting or skipping lines, and
 * releasing tickets. Every member is asynchronous and returns ErrorOr, so callers check for errors
 * before reading the value. Several assignment calls take a PickSessionMode together with the
 * user, facility and device ids.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;

namespace CYNOTIA.Mgr.Services.Picking;

public interface IPickingService
{
    Task<ErrorOr<PickingCart>> GetPickingCartAsync(string data, Guid? pickTicketId);
    /// <summary>
    /// batchId defaults to null, so callers may omit it.
    /// </summary>
    Task<ErrorOr<List<PickingCart>>> GetAllAvailableCartsAsync(int userId, Guid? batchId = null);
    Task<ErrorOr<PickTicketBatchResponse>> AutoAssignByCartTypeAsync(int userId, Guid facilityId, int cartId, int deviceId, PickSessionMode sessionMode);
    /// <summary>
    /// cartId is nullable here, whereas AutoAssignByCartTypeAsync requires it.
    /// </summary>
    Task<ErrorOr<PickTicketBatchResponse>> AutoAssignNextAsync(int userId, Guid facilityId, int deviceId, int? cartId, PickSessionMode sessionMode);
    Task<ErrorOr<IReadOnlyList<PickTicketOrBatchDisplayInfo>>> GetAllAssignedAsync(int userId, Guid facilityId, int deviceId, PickSessionMode sessionMode);
    /// <summary>
    /// Both batchId and pickTicketId are nullable, so either may be left out.
    /// </summary>
    Task<ErrorOr<PickTicketBatchResponse>> GetAssignedPickTicketsAsync(int userId, Guid facilityId, int deviceId, Guid? batchId, Guid? pickTicketId, PickSessionMode sessionMode);
    /// <summary>
    /// The refresh flag is passed alongside the ticket id; GetAssignedBatchAsync takes the same
    /// flag for batches.
    /// </summary>
    Task<ErrorOr<PickTicketBatchResponse>> GetAssignedPickTicketAsync(int userId, Guid facilityId, Guid pickTicketId, int deviceId, bool refresh);
    Task<ErrorOr<PickTicketBatchResponse>> GetAssignedBatchAsync(int userId, Guid facilityId, Guid batchId, int deviceId, bool refresh);
    Task<ErrorOr<IEnumerable<PickTicketListItem>>> GetAvailablePickTicketsAsync(int userId, Guid facilityId, int? cartId, PickSessionMode sessionMode);
    Task<ErrorOr<PickTicketBatchResponse>> AssignPickTicketByIdAsync(int userId, Guid facilityId, int deviceId, Guid? batchId, Guid? pickTicketId, int? cartId, PickSessionMode sessionMode);
    /// <summary>
    /// Returns a ScanAssignResult rather than a PickTicketBatchResponse, so callers handle it apart
    /// from the other assign calls; the caller supplies the allowed pick methods.
    /// </summary>
    Task<ErrorOr<ScanAssignResult>> AssignPickTicketByScanAsync(
    int userId,
    Guid facilityId,
    int deviceId,
    string scan,
    IReadOnlyList<CYNOTIA.Mgr.Dom.Entities.Enums.PickMethod> allowedPickMethods,    
    int? cartId
);
    /// <summary>
    /// isBatch selects between the batch and single-ticket variants of the query; locationId is
    /// optional.
    /// </summary>
    Task<ErrorOr<IReadOnlyList<CYNOTIA.Mgr.Services.Shared.Models.PickTicketInventory>>> GetAvailableOverrideLocationsAsync(int userId, Guid facilityId, int itemId, int? locationId, bool isBatch);
    /// <summary>
    /// Pick-ticket lines are addressed by their own line id, while batch lines are addressed by
    /// batch id plus item id.
    /// </summary>
    Task<ErrorOr<int>> SetOverrideLocationForPickTicketLineAsync(Guid lineId, int locationId, int deviceId);
    Task<ErrorOr<int>> SetOverrideLocationForBatchLineAsync(Guid batchId, int itemId, int locationId, int deviceId);
    Task<ErrorOr<PickingCompleteResponse>> CompletePickAsync(CompletePick data);
    Task<ErrorOr<PickingCompleteResponse>> CompleteShortPickAsync(CompletePick data);
    Task<ErrorOr<PickingCompleteResponse>> CompleteSplitPickAsync(CompletePick data);
    /// <summary>
    /// Unlike the other complete calls, this one takes explicit fields instead of a CompletePick.
    /// </summary>
    Task<ErrorOr<PickingCompleteResponse>> CompleteSplitPickByQuantityAsync(Guid lineId, int locationId, int qty, int userId, int deviceId);
    Task<ErrorOr<GetAvailableQtyAtLocationResponse>> GetAvailableQuantityAsync(int locationId, int itemId);
    Task<ErrorOr<Guid>> CompleteSkipPickAsync(Guid lineId, int deviceId);
    /// <summary>
    /// Takes a list of line ids but returns a single Guid.
    /// </summary>
    Task<ErrorOr<Guid>> CompleteSkipPicksAsync(List<Guid> lineId, int deviceId);
    Task<ErrorOr<Guid>> SetOverflowAsync(Guid lineId, bool overflow);
    Task<ErrorOr<PickingAssignmentLotResolution>> ResolveAssignmentLotAsync(int userId, string lotNumber);
    Task<ErrorOr<Guid>> SplitLinesOnCartChange(Guid pickTicketId, int cartId, int userId);
    /// <summary>
    /// Both ids are nullable, so either a ticket or a batch can be named.
    /// </summary>
    Task<ErrorOr<Success>> ReleasePickTicketsAsync(Guid? pickTicketId, Guid? batchId);
    /// <summary>
    /// locationId is nullable, and splitPartialPicks is passed through with the exception lines.
    /// </summary>
    Task<ErrorOr<int>> PickExceptionOverrideLocationForPickTicketsAsync(List<PickExceptionLine> pickExceptionlines, int? locationId, bool splitPartialPicks, int userId, int deviceId);
    Task<ErrorOr<Success>> PickExceptionSplitLinesToNewPickTicketAsync(List<PickExceptionLine> pickExceptionLines, bool splitPartialPicks, int userId);
    Task<ErrorOr<PickingCompleteResponse>> SplitShortedQuantitiesToNewPickTicketAsync(SplitShortedLinesToPickTicket data);
}
