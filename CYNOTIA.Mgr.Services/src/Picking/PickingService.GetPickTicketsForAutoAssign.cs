/*
 * Builds the batch of pick tickets handed to a user for automatic assignment at one facility with
 * one cart. It checks the session mode, the user and the user's facility membership, then collects
 * the user's zone ids. It asks ResolvePickTicketForPickTicketsAsync for tickets by cart type with
 * auto-assign filters, passing the user group's lock-to-cart and assembly settings. Each returned
 * ticket is parsed into a response, and the first ticket supplies the batch header. Failures come
 * back as ErrorOr errors, not exceptions.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;

namespace CYNOTIA.Mgr.Services.Picking
{
    public partial class PickingService : IPickingService
    {
        /// <summary>
        /// cartId and deviceId are not checked here; they go straight to the resolver and the
        /// parsers.
        /// </summary>
        public async Task<ErrorOr<PickTicketBatchResponse>> GetPickTicketsForAutoAssignAsync(
            PickSessionMode sessionMode,
            int userId,
            Guid facilityId,
            int cartId,
            int deviceId)
        {
            // None is rejected before any lookup, so no user or ticket query runs for an unset
            // mode.
            if (sessionMode == PickSessionMode.None)
            {
                return Error.Validation("General.Validation", "A picking session mode is required. Please select one and try again.");
            }

            // Resolve user with user zones and user facilities
            var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);

            if (user == null)
            {
                return Error.NotFound("General.NotFound", "User not found.");
            }

            // Validate user has access to the requested facility
            var userFacilityIds = user.UserFacilities.Select(uf => uf.FacilityId).ToList();

            // A user with no facilities gets a validation error, which is different from the
            // forbidden error below for a user whose facilities leave out facilityId.
            if (userFacilityIds.Count == 0)
            {
                return Error.Validation("General.Validation", "User is not assigned a facility.");
            }

            if (!userFacilityIds.Contains(facilityId))
            {
                return Error.Forbidden("General.Forbidden", "User does not have access to the requested facility.");
            }

            // The list stays empty when the user has no zones, and the resolver decides what an
            // empty ZoneIds means for filtering.
            var zoneIds = new List<int>();

            if (user.UserZones.Count != 0)
            {
                var userZones = user.UserZones;
                zoneIds = [.. userZones.Select(u => u.ZoneId)];
            }

            // Resolve pick tickets by cart type
            var pickTicketsResult = await ResolvePickTicketForPickTicketsAsync(new()
            {
                LockToCart = user.UserGroup?.PickingSettings.LockToCart ?? false,
                CartId = cartId,
                AssignByCartType = true,
                EnableAssemblyApp = user.UserGroup?.AssemblySettings?.EnableAssemblyApp ?? false,
                ApplyAutoAssignFilters = true,
                SessionMode = sessionMode,
                FacilityId = facilityId,
                ZoneIds = zoneIds,
                UserGroupId = user.UserGroupId
            }).ConfigureAwait(false);

            // Resolver errors are returned unchanged, so the caller sees their original codes.
            if (pickTicketsResult.IsError)
            {
                return pickTicketsResult.Errors;
            }

            var pickTickets = pickTicketsResult.Value;

            // A successful but empty result becomes NotFound, so callers never receive a batch
            // without tickets.
            if (!pickTickets.Any())
            {
                return Error.NotFound("General.NotFound", "No available orders found for cart type.");
            }

            // Use the first pick ticket for the batch response header
            var firstPickTicket = pickTickets.First();
            var picTickets = new List<PickTicketResponse>();
            // The settings are needed only for TrackLotInventory, which goes to either parser; a
            // null result ends the call after tickets were already resolved.
            var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);

            if (appSettings == null)
            {
                return Error.NotFound("General.NotFound", "Could not resolve app settings.");
            }

            // Single pick ticket — use full parse so the pick flow has all fields (PickProduct, Location, etc.)
            // Cart already locked by ResolvePickTicketForPickTicketsAsync.
            if (pickTickets.Count() == 1 )
            {
                // Only this path passes zoneIds, because the batch parser below takes no zone
                // list.
                var singleResponse = await ParsePickTicketAsync(
                        firstPickTicket,
                        deviceId,
                        lockLines: true,
                        lockCart: true,
                        appSettings.TrackLotInventory,
                        zoneIds: zoneIds).ConfigureAwait(false);

                picTickets.Add(singleResponse);
            }
            // Multiple pick tickets — use batch parse to avoid heavy rehydration overhead.
            // Cart already locked by ResolvePickTicketForPickTicketsAsync.
            else
            {
                var batchTickets = await ParsePickTicketBatchAsync(
                        pickTickets,
                        deviceId,
                        lockLines: true,
                        lockCart: true,
                        appSettings.TrackLotInventory).ConfigureAwait(false);

                picTickets.AddRange(batchTickets);
            }

            // Derive cart from the assigned line (the one that locked it with CurrentCartId set).
            // Line state may not be loaded on the new Batch — guard on CurrentCartId, not State.
            var batch = firstPickTicket.Batch;

            // Searches the lines of every ticket for the first one that carries a cart id; if none
            // has one, CartId is null and CartLabel is empty.
            var assignedLine = pickTickets
                .SelectMany(pt => pt.PickTicketLines)
                .FirstOrDefault(l => l.CurrentCartId.HasValue);

            // Header fields come from the first ticket. Sequence uses the batch's Sequence when
            // Batch is loaded, or else the first ticket's own. Rows and Cols are the largest
            // RowIdx and ColIdx among the cart type's compartments, or 0 when there is no cart
            // type.
            var batchTicketResponse = new PickTicketBatchResponse()
            {
                Id = firstPickTicket.BatchId,
                BatchNumber = batch?.Name ?? string.Empty,
                PickMethod = ResolveBatchPickMethod(pickTickets),
                Sequence = batch?.Sequence ?? firstPickTicket.Sequence,
                CartType = firstPickTicket.CartType?.Name ?? string.Empty,
                CartId = assignedLine?.CurrentCartId,
                CartLabel = assignedLine?.CurrentCart?.Label ?? string.Empty,
                Rows = firstPickTicket.CartType?.CartCompartments.Max(c => c.RowIdx) ?? 0,
                Cols = firstPickTicket.CartType?.CartCompartments.Max(c => c.ColIdx) ?? 0,
                PickTickets = picTickets
            };

            return batchTicketResponse;
        }
    }
}
