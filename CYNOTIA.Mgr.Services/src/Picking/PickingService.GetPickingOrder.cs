/*
 * Builds a picking-order response for a user at a facility, either from a batch, from one chosen
 * pick ticket, or, in the private overload, from the tickets tied to a cart. Each path runs the
 * same checks in a fixed order: session mode, user, facility membership, app settings. It then
 * resolves the pick tickets and turns them into PickTicketResponse objects through the parse
 * helpers. Last, it fills the top-level batch, cart and grid fields from the first ticket or line.
 * Failures come back as ErrorOr errors, and the first failed check decides which error the caller
 * sees.
 */
using ErrorOr;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Services;
using LinqKit;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;
namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
    {
        #region Methods
        /// <summary>
        /// When batchId is given it takes precedence and the batch branch runs, so pickTicketId is
        /// only consulted when batchId is null.
        /// </summary>
        public async Task<ErrorOr<PickTicketBatchResponse>> GetPickingOrderAsync(
            int userId,
            Guid facilityId,
            PickSessionMode sessionMode,
            Guid? batchId,
            Guid? pickTicketId,
            int? cartId = null,
            int deviceId = 0)
        {
            // Session mode is mandatory.
            if (sessionMode == PickSessionMode.None)
            {
                return Error.Validation(
                    code: "General.Validation",
                    description: "A picking session mode is required. Please select one and try again.");
            }

            // A missing user gives NotFound before any facility or zone logic runs.
            var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
            if (user is null)
            {
                return Error.NotFound("General.NotFound", "User not found.");
            }

            // An empty facility list yields a Validation error, while a non-empty list lacking
            // facilityId yields Forbidden, so callers can tell unassigned users from users at the
            // wrong facility.
            var userFacilityIds = user.UserFacilities.Select(uf => uf.FacilityId).ToList();
            if (userFacilityIds.Count == 0)
            {
                return Error.Validation("General.Validation", "User is not assigned a facility.");
            }

            if (!userFacilityIds.Contains(facilityId))
            {
                return Error.Forbidden("General.Forbidden", "User does not have access to the requested facility.");
            }

            // zoneIds stays empty for a user without zones; only the pick-ticket path passes it
            // on, to the resolver and to ParsePickTicketAsync.
            var zoneIds = new List<int>();
            if (user.UserZones.Count > 0)      
            {  
          var userZones = user.UserZones;
                zoneIds = userZones.Select(u => u.ZoneId).ToList();
            }

            // Guard against invalid call: neither batch nor pick-ticket supplied.
            if (!batchId.HasValue && !pickTicketId.HasValue)
            {
                // This check sits after the user and facility checks, so an unknown user reports
                // NotFound even when neither id was supplied.
                return Error.Validation("General.Validation", "No data received.");
            }

            var response = new PickTicketBatchResponse();

            // The later appSetting! dereferences rely on this null check returning early.
            var appSetting = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (appSetting is null)
            {
                return Error.NotFound("General.NotFound", "Could not resolve app settings.");
            }

            // The user group's picking settings decide whether pick tickets are locked to a cart.
            bool lockToCart = user.UserGroup?.PickingSettings.LockToCart ?? false;
            IEnumerable<PickTicket> pickTickets;
            if (batchId.HasValue)
            {
                // The batch resolver receives no zone ids, so zone membership plays no part in
                // which batch tickets are returned here.
                pickTickets = await ResolveBatchForPickTicketsAsync(facilityId, user.UserGroupId, sessionMode, user.UserGroup?.AssemblySettings?.EnableAssemblyApp ?? false, cartId, batchId, "", false).ConfigureAwait(false);
                if (!pickTickets.Any())
                {
                    return Error.NotFound("General.NotFound", "No available pick tickets found.");
                }

                // Batch members share one cart, so the whole batch must be cart-lockable.
                var cartEligibility = await ValidateAutoAssignEligibilityAsync(pickTickets, lockToCart, cartId).ConfigureAwait(false);
                if (cartEligibility.IsError)
                {
                    return cartEligibility.Errors;
                }

                // Enumerable.First throws when the parsed sequence is empty, so this line turns an
                // empty parse into an exception instead of an ErrorOr result.
                var batchPickTicketResponse = await ParsePickTicketBatchAsync(pickTickets, deviceId, true, true, appSetting!.TrackLotInventory, cartId).ConfigureAwait(false);
                _ = batchPickTicketResponse.First();

                // Takes the first line across all tickets that already sits on a cart; it is the
                // fallback source for the cart id and cart label.
                var firstLine = pickTickets.SelectMany(pt => pt.PickTicketLines).FirstOrDefault(l => l.CurrentCartId.HasValue);

                // Set top-level batch fields from the batch entity
                response.Id = batchId;
                // The batch name and sequence come from the first ticket's Batch navigation and
                // become empty string or 0 when it is absent.
                response.BatchNumber = pickTickets.FirstOrDefault()?.Batch?.Name ?? string.Empty;
                response.PickTickets = batchPickTicketResponse;
                response.PickMethod = ResolveBatchPickMethod(pickTickets);
                response.Sequence = pickTickets.FirstOrDefault()?.Batch?.Sequence ?? 0;
                response.CartType = batchPickTicketResponse.First()?.CartType ?? string.Empty;
                // An explicit cartId wins, so with cartId 5 and a line on cart 9 the response
                // reports 5.
                response.CartId = cartId ?? firstLine?.CurrentCartId;
                response.CartLabel = firstLine?.CurrentCart?.Label ?? string.Empty;
                // Rows and Cols are the highest RowIdx and ColIdx among the cart type's
                // compartments, e.g. RowIdx values 1, 2, 3 give 3. Max throws on a cart type with
                // no compartments.
                response.Rows = pickTickets.FirstOrDefault()?.CartType?.CartCompartments.Max(c => c.RowIdx) ?? 0;
                response.Cols = pickTickets.FirstOrDefault()?.CartType?.CartCompartments.Max(c => c.ColIdx) ?? 0;
            }
            else if (pickTicketId.HasValue)
            {
                // Unlike the batch path, this request carries the user's zone ids and the
                // cart-lock flag to the resolver.
                var resolveRequest = new ResolvePickingOrder
                {
                    LockToCart = lockToCart,
                    CartId = cartId,
                    PickTicketId = pickTicketId,
                    FacilityId = facilityId,
                    UserGroupId = user.UserGroupId,
                    EnableAssemblyApp = user.UserGroup?.AssemblySettings?.EnableAssemblyApp ?? false,
                    SessionMode = sessionMode,
                    ZoneIds = zoneIds
                };
                var resolution = await ResolvePickTicketForPickTicketsAsync(resolveRequest).ConfigureAwait(false);
                if (resolution.IsError)
                {
                    return resolution.Errors;
                }
                pickTickets = resolution.Value;

                if (!pickTickets.Any())
                {
                    return Error.NotFound("General.NotFound", "No available pick tickets found.");
                }

                // Selecting a specific pick ticket requires all of its lines to be cart-lockable.
                var ptCartEligibility = await ValidateAutoAssignEligibilityAsync(pickTickets, lockToCart, cartId).ConfigureAwait(false);
                if (ptCartEligibility.IsError)
                {
                    return ptCartEligibility.Errors;
                }

                // The first resolved ticket drives the batch check, the parse and the top-level
                // fields.
                var pickTicket = pickTickets.First();
                var pickTicketResponses = new List<PickTicketResponse>();

                if (!batchId.HasValue)
                {
                    // A ticket that belongs to a batch is rejected here, so only standalone
                    // tickets are parsed individually.
                    if (pickTicket.BatchId.HasValue)
                    {
                        return Error.Validation(
                            "General.Validation",
                            "This pick ticket belongs to a batch and must be picked through the batch; it cannot be assigned to a device individually.");
                    }

                    // Parsing receives zoneIds, which the batch parse does not.
                    var singleResponse = await ParsePickTicketAsync(pickTicket, deviceId, true, true, appSetting!.TrackLotInventory, zoneIds).ConfigureAwait(false);
                    pickTicketResponses.Add(singleResponse);
                }
                else
                {
                    var batchResponse = await ParsePickTicketBatchAsync(pickTickets, deviceId, true, true, appSetting!.TrackLotInventory, cartId).ConfigureAwait(false);
                    pickTicketResponses.AddRange(batchResponse);
                }

                var batch = pickTicket.Batch;
                var firstLine = pickTickets.SelectMany(pt => pt.PickTicketLines).FirstOrDefault(l => l.CurrentCartId.HasValue);

                // Set top-level fields from the batch entity
                response.Id = pickTicket.BatchId;
                response.BatchNumber = batch?.Name ?? string.Empty;
                response.PickMethod = ResolveBatchPickMethod(pickTickets);
                // Without a batch the sequence falls back to the ticket's own Sequence.
                response.Sequence = batch?.Sequence ?? pickTicket.Sequence;
                response.CartId = cartId ?? firstLine?.CurrentCartId;
                response.CartLabel = firstLine?.CurrentCart?.Label ?? string.Empty;
                response.Rows = pickTicket.CartType?.CartCompartments.Max(c => c.RowIdx) ?? 0;
                response.Cols = pickTicket.CartType?.CartCompartments.Max(c => c.ColIdx) ?? 0;

                response.PickTickets = pickTicketResponses;
            }

            return response;
        }

        /// <summary>
        /// Resolves work from a cart alone, without a batch or ticket id. It parses only the first
        /// resolved ticket and then trims its lines to those on the given cart.
        /// </summary>
        private async Task<ErrorOr<PickTicketBatchResponse>> GetPickingOrderAsync(
            int userId,
            Guid facilityId,
            PickSessionMode sessionMode,
            int cartId,
            int deviceId = 0)
        {
            // Session mode is mandatory.
            if (sessionMode == PickSessionMode.None)
            {
                return Error.Validation(
                    code: "General.Validation",
                    description: "A picking session mode is required. Please select one and try again.");
            }

            var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
            if (user is null)
            {
                return Error.NotFound("General.NotFound", "User not found.");
            }

            var userFacilityIds = user.UserFacilities.Select(uf => uf.FacilityId).ToList();
            if (userFacilityIds.Count == 0)
            {
                return Error.Validation("General.Validation", "User is not assigned a facility.");
            }

            if (!userFacilityIds.Contains(facilityId))
            {
                return Error.Forbidden("General.Forbidden", "User does not have access to the requested facility.");
            }

            // Unlike the public overload, zone ids are taken without a count check; a user without
            // zones gives an empty list.
            var zoneIds = user.UserZones.Select(z => z.ZoneId).ToList();

            var response = new PickTicketBatchResponse();

            var appSetting = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (appSetting is null)
            {
                return Error.NotFound("General.NotFound", "Could not resolve app settings.");
            }

            bool lockToCart = user.UserGroup?.PickingSettings.LockToCart ?? false;
            IEnumerable<PickTicket> pickTickets;
            {
                // The request has no PickTicketId, so the resolver selects tickets from the cart,
                // facility, group, session mode and zones.
                ErrorOr<IEnumerable<PickTicket>> resolution = await ResolvePickTicketForPickTicketsAsync(new ResolvePickingOrder
                {
                    LockToCart = lockToCart,
                    CartId = cartId,
                    FacilityId = facilityId,
                    UserGroupId = user.UserGroupId,
                    EnableAssemblyApp = user.UserGroup?.AssemblySettings?.EnableAssemblyApp ?? false,
                    SessionMode = sessionMode,
                    ZoneIds = zoneIds
                }).ConfigureAwait(false);
                if (resolution.IsError)
                {
                    return resolution.Errors;
                }
                pickTickets = resolution.Value;
            }

            if (!pickTickets.Any())
            {
                return Error.NotFound("General.NotFound", "No available pick tickets found.");
            }

            var pickTicketResponses = new List<PickTicketResponse>();

            // Only the first ticket is parsed even if several are resolved, yet
            // ResolveBatchPickMethod and firstLine below still look at all of them.
            var pickTicket = pickTickets.First();
            var singleResponse = await ParsePickTicketAsync(pickTicket, deviceId, true, true, appSetting!.TrackLotInventory, zoneIds).ConfigureAwait(false);
            pickTicketResponses.Add(singleResponse);
            var firstLine = pickTickets.SelectMany(pt => pt.PickTicketLines).FirstOrDefault(l => l.CurrentCartId.HasValue);

            // Single pick tickets cannot be part of a batch, so $$BatchId$$ is not available.
            if (!pickTicketResponses.Any())
            {
                return Error.NotFound("General.NotFound", "No pick tickets Found.");
            }

            // Set top-level fields from the batch entity
            response.Id = null;
            // A cart-driven order has no batch, so the id and batch number are cleared rather than
            // read from a Batch entity.
            response.BatchNumber = string.Empty;
            response.PickMethod = ResolveBatchPickMethod(pickTickets);
            response.Sequence = pickTicket.Sequence;
            response.PickTickets = pickTicketResponses;
            // The response always reports the requested cart, not a cart found on a line.
            response.CartId = cartId;
            response.CartLabel = firstLine?.CurrentCart?.Label ?? string.Empty;
            // Taken from the single parsed response added above.
            response.CartType = pickTicketResponses.First().CartType;
            response.Rows = pickTicket.CartType?.CartCompartments.Max(c => c.RowIdx) ?? 0;
            response.Cols = pickTicket.CartType?.CartCompartments.Max(c => c.ColIdx) ?? 0;

            foreach (var ticketResponse in response.PickTickets)
            {
                // Keeps only lines on the requested cart; with lines on carts 7 and 9 and cartId
                // 7, only the cart-7 line remains.
                ticketResponse.Lines = ticketResponse.Lines.Where(x => x.CartId == cartId);
            }

            // Tickets left with no lines are dropped, so PickTickets can end up empty while
            // Sequence, CartType and grid size still reflect the first ticket.
            response.PickTickets = response.PickTickets.Where(x => x.Lines.Any());
            return response;
        }
        #endregion
    }
