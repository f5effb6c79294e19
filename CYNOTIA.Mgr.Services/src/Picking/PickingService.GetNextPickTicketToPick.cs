/*
 * Picks the next unit of picking work for a user at a facility and returns it as one
 * PickTicketBatchResponse. The request is checked in a fixed order (session mode, user, the user's
 * facility links, access to the requested facility), and each failure returns a different error.
 * The user's zone ids and group settings are then passed to ResolvePickTicketForPickTicketsAsync.
 * The first returned ticket decides the path: with no batch, only that ticket is parsed; otherwise
 * every returned ticket is parsed as a batch, with lines and cart locked. Cart and grid details
 * are taken from the first ticket and from the first line that has a cart.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using LinqKit;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using System.Text.Encodings.Web;
using System.Text.Json;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;
using CYNOTIA.Mgr.Services.Shared.Models;
using PickTicketLineShort = CYNOTIA.Mgr.Dom.Entities.PickTicketLineShort;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{
    /// <summary>
    /// Request the next pick to execute, a pick ticket or a batch of pick tickets.
    /// 
    /// If the first resolved pick ticket has no batch, that single ticket is parsed;
    /// otherwise every ticket of the batch is parsed and returned together.
    /// </summary>
    /// <param name="sessionMode" cref="PickSessionMode">Used to determine which type of pick to request, tickets or batch of tickets.</param>
    /// <returns>A batch of tickets or a single ticket with all its pick lines.</returns>
    /// <remarks><see cref="ResolvePickTicketForPickTicketsAsync"/></remarks>
    public async Task<ErrorOr<PickTicketBatchResponse>> GetNextPickTicketToPickAsync(
        PickSessionMode sessionMode,
        int userId,
        Guid facilityId,
        int? cartId,
        int deviceId)
    {
        // A None mode is rejected before any user or database lookup.
        if (sessionMode == PickSessionMode.None)
        {
            return Error.Validation(Resources.General.Validation,
                Resources.Picking_PickingService.SessionMode_Required_Error);
        }
        
        // --- Current User ---
        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
        {
            return Error.NotFound(Resources.General.NotFound,
                Resources.Picking_PickingService.User_Not_Found_Error);
        }
        
        // --- Facility of User (SDK: t.User.getCurrentUser) ---
        var accessibleFacilityIds = user.UserFacilities.Select(uf => uf.FacilityId).ToList();
        
        // A user with no facility links gets a Validation error, while a user whose links exclude
        // the requested facility gets Forbidden at the next check.
        if (accessibleFacilityIds.Count == 0)
        {
            return Error.Validation(Resources.General.Validation,
                Resources.Picking_PickingService.Facility_Required_Error);
        }
        
        if (!accessibleFacilityIds.Contains(facilityId))
        {
            return Error.Forbidden(Resources.General.Forbidden,
                Resources.Picking_PickingService.Facility_Access_Denied_Error);
        } 
        
        // --- Zones of User (SDK: t.User.getZoneIds)
        var zoneIds = new List<int>();
        // zoneIds is never null; a user without zones passes an empty list to the resolver and to
        // parsing.
        if (user.UserZones.Count != 0)
        {
            zoneIds = user.UserZones.Select(u => u.ZoneId).ToList();
        }
        // END - Zones of User

        var lockToCart = user.UserGroup?.PickingSettings.LockToCart ?? false;
        
        // LockToCart and EnableAssemblyApp default to false when the user has no group or those
        // settings are missing.
        var ticketsResult = await ResolvePickTicketForPickTicketsAsync(new ResolvePickingOrder
        {
            LockToCart = lockToCart,
            CartId = cartId,
            ApplyAutoAssignFilters = true,
            FacilityId = facilityId,
            UserGroupId = user.UserGroupId,
            EnableAssemblyApp = user.UserGroup?.AssemblySettings?.EnableAssemblyApp ?? false,
            SessionMode = sessionMode,
            ZoneIds = zoneIds
        }).ConfigureAwait(false);

        // Resolver errors are returned as they are.
        if (ticketsResult.IsError)
        {
            return ticketsResult.Errors;
        }
        var pickTickets = ticketsResult.Value;

        // An empty candidate list is reported as NotFound, separate from resolver failures.
        if (!pickTickets.Any())
        {
            return Error.NotFound(Resources.General.NotFound,
                Resources.Picking_PickingService.Pick_Ticket_Not_Found_Error);
        }
        
        var firstPickTicket = pickTickets.First();

        var pickTicketResponses = new List<PickTicketResponse>();

        // Settings are loaded only once a ticket has been found; TrackLotInventory is passed to
        // either parsing path.
        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);

        if (appSettings is null)
        {
            return Error.NotFound(Resources.General.NotFound, 
                Resources.Picking_PickingService.Unable_Resolve_App_Settings_Error);
        }
        
        // Only the first ticket's BatchId chooses the path, so if it has no batch, any other
        // returned tickets are not parsed.
        if (firstPickTicket.BatchId is null)
        {
            var ticketResponse = await ParsePickTicketAsync(firstPickTicket, deviceId: deviceId, lockLines: true, lockCart: true, trackLotInventory: appSettings.TrackLotInventory, zoneIds: zoneIds).ConfigureAwait(false);
            pickTicketResponses.Add(ticketResponse);
        }
        else
        {
            // Parse each ticket in the batch and merge
            var batchResponse = await ParsePickTicketBatchAsync(pickTickets, deviceId: deviceId, lockLines: true, lockCart: true, trackLotInventory: appSettings.TrackLotInventory).ConfigureAwait(false);
            pickTicketResponses.AddRange(batchResponse);
        }
        
        var pickTicketBatch = firstPickTicket.Batch;
        // CartId and CartLabel come from the first line, across all tickets in order, whose
        // CurrentCartId is set; if no line has one, CartId is null and the label is empty.
        var pickTicketLine = pickTickets
            .SelectMany(pt => pt.PickTicketLines)
            .FirstOrDefault(l => l.CurrentCartId.HasValue);

        // For an unbatched ticket, Id is null and Sequence falls back to the ticket's own. Rows
        // and Cols are the largest row and column indexes among the cart type's compartments, or 0
        // when the ticket has no cart type.
        var result = new PickTicketBatchResponse
        {
            Id = firstPickTicket.BatchId, // Same batch ID
            BatchNumber = pickTicketBatch?.Name ?? string.Empty,
            PickMethod = ResolveBatchPickMethod(pickTickets),
            Sequence = pickTicketBatch?.Sequence ?? firstPickTicket.Sequence,
            CartType = firstPickTicket.CartType?.Name ?? string.Empty,
            CartId = pickTicketLine?.CurrentCartId,
            CartLabel = pickTicketLine?.CurrentCart?.Label ?? string.Empty,
            Rows = firstPickTicket.CartType?.CartCompartments.Max(c => c.RowIdx) ?? 0,
            Cols = firstPickTicket.CartType?.CartCompartments.Max(c => c.ColIdx) ?? 0,
            PickTickets = pickTicketResponses // All parsed tickets
        };

        return result;
    }
}
