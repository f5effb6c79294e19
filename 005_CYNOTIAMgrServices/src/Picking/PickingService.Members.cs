using ErrorOr;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Picking;

/// <summary>
/// The interface members whose bodies were shipped under other names, joined to them.
/// </summary>
public partial class PickingService : IPickingService
{
    public Task<ErrorOr<PickTicketBatchResponse>> AutoAssignByCartTypeAsync(int userId, Guid facilityId, int cartId, int deviceId, PickSessionMode sessionMode) =>
        GetPickTicketsForAutoAssignAsync(sessionMode, userId, facilityId, cartId, deviceId);

    public Task<ErrorOr<PickTicketBatchResponse>> AutoAssignNextAsync(int userId, Guid facilityId, int deviceId, int? cartId, PickSessionMode sessionMode) =>
        GetNextPickTicketToPickAsync(sessionMode, userId, facilityId, cartId, deviceId);

    public Task<ErrorOr<PickTicketBatchResponse>> GetAssignedPickTicketsAsync(int userId, Guid facilityId, int deviceId, Guid? batchId, Guid? pickTicketId, PickSessionMode sessionMode) =>
        ResolvePickTicketForBatchAsync(userId, facilityId, batchId, deviceId, pickTicketId, sessionMode);

    public Task<ErrorOr<PickTicketBatchResponse>> GetAssignedPickTicketAsync(int userId, Guid facilityId, Guid pickTicketId, int deviceId, bool refresh) =>
        GetPickTicketAsync(userId, facilityId, pickTicketId, deviceId, refresh);

    public Task<ErrorOr<PickTicketBatchResponse>> GetAssignedBatchAsync(int userId, Guid facilityId, Guid batchId, int deviceId, bool refresh) =>
        GetPickBatchAsync(userId, facilityId, batchId, deviceId, refresh);

    public Task<ErrorOr<PickTicketBatchResponse>> AssignPickTicketByIdAsync(int userId, Guid facilityId, int deviceId, Guid? batchId, Guid? pickTicketId, int? cartId, PickSessionMode sessionMode) =>
        GetPickingOrderAsync(userId, facilityId, sessionMode, batchId, pickTicketId, cartId, deviceId);

    public Task<ErrorOr<IReadOnlyList<PickTicketInventory>>> GetAvailableOverrideLocationsAsync(int userId, Guid facilityId, int itemId, int? locationId, bool isBatch) =>
        GetLocationsForPickTicketAsync(userId, itemId, facilityId, locationId, isBatch);

    public Task<ErrorOr<PickingCompleteResponse>> CompleteShortPickAsync(CompletePick data) => ShortPickAsync(data);

    public Task<ErrorOr<PickingCompleteResponse>> CompleteSplitPickAsync(CompletePick data) => CompleteAsync(data);

    public Task<ErrorOr<GetAvailableQtyAtLocationResponse>> GetAvailableQuantityAsync(int locationId, int itemId) =>
        GetAvailableQtyAtLocation(locationId, itemId);

    public Task<ErrorOr<int>> PickExceptionOverrideLocationForPickTicketsAsync(List<PickExceptionLine> pickExceptionlines, int? locationId, bool splitPartialPicks, int userId, int deviceId) =>
        OverrideLocationsSuggested(pickExceptionlines, locationId, userId, deviceId);
}
