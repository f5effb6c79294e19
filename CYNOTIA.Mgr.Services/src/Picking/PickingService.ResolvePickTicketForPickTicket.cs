/*
 * Resolves the pick ticket a user's device should work on, or its whole batch, and wraps the
 * result in a batch response. It first checks that the user exists and may access the facility,
 * then collects the user's zones. ResolvePickTicketForPickTicketsAsync then finds matching tickets
 * using the user group's settings. Each failed check or lookup returns an ErrorOr error.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{
    public async Task<ErrorOr<PickTicketBatchResponse>> ResolvePickTicketForPickTicketAsync(int userId, Guid facilityId, Guid pickTicketId, int deviceId, bool refresh = false)
    {
        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null) return Error.NotFound("General.NotFound", "User not found.");
        var facilityIds = user.UserFacilities.Select(uf => uf.FacilityId).ToList();
        // An empty facility list gives a validation error before the access check, so unassigned
        // users get a different error from users assigned to other facilities.
        if (facilityIds.Count == 0) return Error.Validation("General.Validation", "User is not assigned a facility.");
        if (!facilityIds.Contains(facilityId)) return Error.Forbidden("General.Forbidden", "User does not have access to the requested facility.");

        // Users without zones pass an empty list both to the ticket lookup and to
        // ParsePickTicketAsync.
        var zoneIds = new List<int>();
        if (user.UserZones.Count != 0)
        {
            var userZones = user.UserZones;
            zoneIds = userZones.Select(u => u.ZoneId).ToList();
        }

        // The refresh flag switches between fetching assigned orders and refreshing the picked
        // order. Without a user group, LockToCart and EnableAssemblyApp are false.
        var pickTicketsResult = await ResolvePickTicketForPickTicketsAsync(new ResolvePickingOrder
        {
            LockToCart = user.UserGroup?.PickingSettings.LockToCart ?? false,
            PickTicketId = pickTicketId,
            DeviceId = deviceId,
            GetAssignedOrders = !refresh,
            RefreshPickedOrder = refresh,
            FacilityId = facilityId,
            UserGroupId = user.UserGroupId,
            EnableAssemblyApp = user.UserGroup?.AssemblySettings?.EnableAssemblyApp ?? false,
            ZoneIds = zoneIds
        }).ConfigureAwait(false);

        if (pickTicketsResult.IsError) return pickTicketsResult.Errors;

        var pickTickets = pickTicketsResult.Value;
        if (!pickTickets.Any())
            return Error.NotFound("General.NotFound", "No pick tickets assigned to device.");

        // The first ticket decides whether the response is batched, and it supplies the batch,
        // sequence and cart type.
        var pickTicket = pickTickets.First();
        var response = new List<PickTicketResponse>();
        int? resolvedCartId = null;
        var resolvedCartLabel = string.Empty;

        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (appSettings is null)
        {
            return Error.NotFound("General.NotFound", "Could not resolve app settings.");
        }

        // An unbatched ticket is parsed alone, and its first line with a cart supplies the cart ID
        // and label.
        if (pickTicket.BatchId is null)
        {
            var mainResponse = await ParsePickTicketAsync(pickTicket, deviceId, false, true, appSettings.TrackLotInventory, zoneIds).ConfigureAwait(false);
            var sourceLine = mainResponse.Lines.FirstOrDefault(line => line.CartId is not null);
            if (sourceLine is not null)
            {
                resolvedCartId = sourceLine.CartId;
                resolvedCartLabel = sourceLine.CartLabel;
            }
            response.Add(mainResponse);
        }
        else
        {
            // Batched tickets are parsed together and leave resolvedCartId null, so the cart comes
            // from currentLine below.
            var childPickTickets = await ParsePickTicketBatchAsync(pickTickets, deviceId, false, true, appSettings.TrackLotInventory).ConfigureAwait(false);
            response.AddRange(childPickTickets);
        }

        var batch = pickTicket.Batch;
        // For an unbatched ticket, currentLine stays null, so only a parsed line can supply its
        // cart.
        var currentLine = pickTicket.BatchId is not null
            ? pickTickets.SelectMany(pt => pt.PickTicketLines).FirstOrDefault(l => l.CurrentCartId is not null)
            : null;

        // The sequence falls back to the ticket's own sequence when there is no batch. Rows and
        // Cols are the highest compartment indexes, or 0 when there is no cart type.
        var batchResponse = new PickTicketBatchResponse
        {
            Id = pickTicket.BatchId,
            BatchNumber = batch?.Name ?? string.Empty,
            PickMethod = ResolveBatchPickMethod(pickTickets),
            Sequence = batch?.Sequence ?? pickTicket.Sequence,
            CartType = pickTicket.CartType?.Name ?? string.Empty,
            CartId = resolvedCartId ?? currentLine?.CurrentCartId,
            CartLabel = string.IsNullOrEmpty(resolvedCartLabel) ? currentLine?.CurrentCart?.Label ?? string.Empty : resolvedCartLabel,
            Rows = pickTicket.CartType?.CartCompartments.Max(c => c.RowIdx) ?? 0,
            Cols = pickTicket.CartType?.CartCompartments.Max(c => c.ColIdx) ?? 0,
            PickTickets = response
        };

        return batchResponse;
    }
}
