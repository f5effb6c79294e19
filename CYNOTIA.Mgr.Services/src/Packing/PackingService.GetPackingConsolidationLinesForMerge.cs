/*
 * Checks that a set of consolidations and pick tickets may be packed together, combines them into
 * one fulfillable consolidation, and then returns that consolidation's packing lines. The inputs
 * are deduplicated and checked first against the database, without tracking. The checks, in order:
 * an on-hold consolidation, consolidations that are missing or Completed or Cancelled or have
 * pack-active lines, and pick tickets that are missing, already attached or without picks. Order
 * IDs from both inputs are gathered so that everything can be required to come from one order.
 * Only after all checks pass does it merge, create or attach, and then it delegates to
 * GetPackingConsolidationLinesAsync with the target ID.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Dom.Entities.Enums;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;
using CYNOTIA.Mgr.Services.Packing;
using CYNOTIA.Mgr.Services.Packing.Models;

namespace CYNOTIA.Mgr.Services.Packing
{
    public partial class PackingService : IPackingService
    {
        /// <summary>
        /// Returns the first failed check as an error, or the errors of the first failing merge,
        /// create or attach call, and otherwise the result of the station-context lookup.
        /// </summary>
        public async Task<ErrorOr<PackingConsolidationLinesResponse>> GetPackingConsolidationLinesForMergeAsync(ConsolidateForPackingRequest data)
        {
            // Deduplication matters because the later found-count checks compare row counts with
            // these lists; for example, [A, A] becomes [A], so one matching row passes the check.
            var consolidationIds = (data.ConsolidationIds ?? new List<Guid>()).Distinct().ToList();
            var pickTicketIds = (data.PickTicketIds ?? new List<Guid>()).Distinct().ToList();

            // Null and empty lists are treated alike, so a request with neither list gets this
            // validation error.
            if (consolidationIds.Count == 0 && pickTicketIds.Count == 0)
            {
                return Error.Validation("General.Validation", "At least one consolidation or pick ticket must be supplied.");
            }

            // 1. Any consolidation on hold (status 5)?
            var onHold = await _db.FulfillableConsolidations
                .AsNoTracking()
                .AnyAsync(c => consolidationIds.Contains(c.Id)
                              && c.Status == PickTicketConsolidationStatus.OnHold)
                .ConfigureAwait(false);
            // With no consolidation IDs the query matches nothing, so a pick-ticket-only request
            // never fails here.
            if (onHold)
            {
                return Error.Conflict("Packing.ConsolidationOnHold",
                    "This consolidation is on hold and can't be packed.");
            }

            // A set, so consolidations and pick tickets from the same order add only one entry.
            var involvedOrderIds = new HashSet<Guid>();

            // 2. Existing consolidations that are terminal (Completed, Cancelled) can't merge.
            if (consolidationIds.Count > 0)
            {
                // Only the ID, order and status are loaded; these are enough for the count, status
                // and order checks below.
                var existing = await _db.FulfillableConsolidations
                    .AsNoTracking()
                    .Where(c => consolidationIds.Contains(c.Id))
                    .Select(c => new
                    {
                        c.Id,
                        c.OrderId,
                        c.Status
                    })
                    .ToListAsync()
                    .ConfigureAwait(false);

                // Any difference between rows found and distinct IDs requested is reported as not
                // found, without naming the missing ID.
                if (existing.Count != consolidationIds.Count)
                {
                    return FulfillableConsolidationErrors.NotFound;
                }

                // Returns the first Completed or Cancelled consolidation among the loaded rows;
                // only that one is reported.
                var inTransit = existing.FirstOrDefault(c =>
                    c.Status is PickTicketConsolidationStatus.Completed
                    or PickTicketConsolidationStatus.Cancelled);
                if (inTransit is not null)
                {
                    return FulfillableConsolidationErrors.TerminalCannotMerge(inTransit.Id, inTransit.Status);
                }

                // One pack-active line in any requested consolidation blocks the whole request.
                var anyPackActiveLines = await _db.FulfillableConsolidationLines
                    .AsNoTracking()
                    .AnyAsync(l => consolidationIds.Contains(l.ConsolidationId) && l.PackActive)
                    .ConfigureAwait(false);
                if (anyPackActiveLines)
                {
                    return FulfillableConsolidationErrors.PackActiveCannotMerge;
                }

                foreach (var c in existing)
                {
                    involvedOrderIds.Add(c.OrderId);
                }
            }

            // 3. Pick tickets that need to be attached.
            if (pickTicketIds.Count > 0)
            {
                var pickTickets = await _db.PickTickets
                    .AsNoTracking()
                    .Where(pt => pickTicketIds.Contains(pt.Id))
                    .Select(pt => new
                    {
                        pt.Id,
                        pt.OrderId,
                        pt.PickTicketConsolidationId,
                        HasPicks = pt.PickTicketLines.Any(ptl => ptl.Picks.Any())
                    })
                    .ToListAsync()
                    .ConfigureAwait(false);

                // Same count rule as for consolidations: one unmatched pick ticket ID fails the
                // request.
                if (pickTickets.Count != pickTicketIds.Count)
                {
                    return FulfillableConsolidationErrors.PickTicketNotFound;
                }

                // A pick ticket that already belongs to a consolidation is rejected rather than
                // moved; the Value access below follows from this filter.
                var alreadyAttached = pickTickets.FirstOrDefault(pt => pt.PickTicketConsolidationId is not null);
                if (alreadyAttached is not null)
                {
                    return FulfillableConsolidationErrors.PickTicketAlreadyAttached(alreadyAttached.Id, alreadyAttached.PickTicketConsolidationId!.Value);
                }

                // HasPicks was computed in the query as some line of the ticket having at least
                // one pick.
                var noPicks = pickTickets.FirstOrDefault(pt => pt.HasPicks == false);
                if (noPicks is not null)
                {
                    return Error.Validation("General.Validation",
                        $"Pick ticket '{noPicks.Id}' has no picks to pack.");
                }

                foreach (var pt in pickTickets)
                {
                    involvedOrderIds.Add(pt.OrderId);
                }
            }

            // 4. Source-order guard: everything packed together must come from a single order.
            if (involvedOrderIds.Count > 1)
            {
                // For example, a consolidation from order X plus a pick ticket from order Y gives
                // two IDs and is rejected; if both come from X the set holds one ID and the flow
                // continues.
                return FulfillableConsolidationErrors.OrderMismatchCannotMerge;
            }

            // 5. Materialize a target: pre-existing consolidation, or a new one from picks.
            var packUser = await _userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
            // Falls back to "SYSTEM" when no user is returned or its name is blank; this name is
            // passed as the performer to the merge and create calls.
            var packPerformedBy = string.IsNullOrWhiteSpace(packUser?.UserName) ? "SYSTEM" : packUser.UserName;

            Guid targetId;
            if (consolidationIds.Count > 0)
            {
                // Distinct keeps first occurrences in order, so the first listed consolidation
                // becomes the destination; with [A, B, C], B and then C are merged into A.
                targetId = consolidationIds[0];

                // Merge any remaining source consolidations into the first one.
                foreach (var sourceId in consolidationIds.Skip(1))
                {
                    var merge = await _fulfillableConsolidationService.MergeAsync(new MergeFulfillableConsolidationsWithIds
                    {
                        SourceId = sourceId,
                        DestinationId = targetId,
                        Config = new MergeFulfillableConsolidationConfig
                        {
                            CombineNotes = true,
                            CombineLineNotes = true
                        },
                        OverrideFields = new List<string>(),
                        OverrideLineFields = new List<string>()
                    }, packPerformedBy).ConfigureAwait(false);
                    // Stops at the first failed merge and returns its errors; later sources are
                    // not merged.
                    if (merge.IsError)
                    {
                        return merge.Errors;
                    }
                }
            }
            else
            {
                // Picks-only: spin up a fresh fulfillable consolidation.
                var createResult = await _fulfillableConsolidationCreateService.CreateAsync(new CreateFulfillableConsolidationWithIds
                {
                    PickTicketIds = pickTicketIds
                }, new CreateFulfillableConsolidationConfig(), packPerformedBy).ConfigureAwait(false);
                if (createResult.IsError)
                {
                    return createResult.Errors;
                }
                // The new consolidation's ID becomes the target, just as the first existing ID
                // does in the merge path.
                targetId = createResult.Value;
                // The create call already received these pick tickets, so clearing the list makes
                // the attach loop below do nothing.
                pickTicketIds.Clear(); // Already absorbed by the create — don't re-attach below.
            }

            // 6. Attach any pick tickets the caller still needed attaching.
            foreach (var pickTicketId in pickTicketIds)
            {
                // Only reached with entries in the merge path; each pick ticket is attached to the
                // target in request order.
                var attach = await _fulfillableConsolidationService.AttachPickTicketAsync(targetId, pickTicketId).ConfigureAwait(false);
                if (attach.IsError)
                {
                    // The first attach failure ends the loop, so the hand-off below runs only
                    // after every attach succeeded.
                    return attach.Errors;
                }
            }

            // 7. Hand off to the existing station-context endpoint.
            return await GetPackingConsolidationLinesAsync(new GetPackingConsolidationLinesRequest
            {
                UserId = data.UserId,
                DeviceId = data.DeviceId,
                ConsolidationId = targetId,
                CartId = data.CartId,
                CartCompartmentId = data.CartCompartmentId,
                PrintToStationTrigger = data.PrintToStationTrigger
            }).ConfigureAwait(false);
        }
    }
}
