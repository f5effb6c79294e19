/*
 * Changes the quantity on one recorded pick after checking two limits: the new value must not
 * exceed what its pick ticket line still allows, and it must not drop the line's picked total
 * below what is already packed against it. It loads the pick in one query along with its line, the
 * line's other picks, the line's fulfillable consolidation packs and the pick ticket. It then
 * saves and publishes a pick ticket state-change event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.PickTicketLines.Models;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;

namespace CYNOTIA.Mgr.Services.PickTicketLines
{
    /// <summary>
    /// Service for managing pick ticket lines
    /// </summary>
    public partial class PickTicketLineService : IPickTicketLineService
    {
        /// <summary>
        /// Updates the pick quantity on the provided picked line.
        /// </summary>
        /// <param name="pickId">The id of the pick.</param>
        /// <param name="quantity">The new quantity of the pick.</param>
        /// <returns>Result of the operation</returns>
        public async Task<ErrorOr<Success>> UpdateQuantityOnPick(Guid pickId, int quantity)
        {
            // Zero is accepted and only negative quantities are rejected.
            if (quantity < 0)
                return Error.Validation("General.Validation", "Error. Updated quantity must be positive.");

            // The checks below sum the line's picks and packs, and the event reads the pick
            // ticket's order and batch ids, so all of these are loaded with the pick.
            Pick? pick = await _db.Picks.Include(p => p.PickTicketLine)
                                        .ThenInclude(ptl => ptl.Picks)
                                        .Include(p => p.PickTicketLine)
                                        .ThenInclude(ptl => ptl.ConsolidationLines)
                                        .ThenInclude(cl => (cl as FulfillableConsolidationLine)!.Packs)
                                        .Include(p => p.PickTicketLine)
                                        .ThenInclude(ptl => ptl.PickTicket)
                                        .FirstOrDefaultAsync(p => p.Id == pickId)
                                        .ConfigureAwait(false);

            if (pick == null)
                return Error.NotFound("General.NotFound", "Error. Could not find pick to update.");

            int totalPicked = pick.PickTicketLine.Quantity;
            int ticketPicks = pick.PickTicketLine.Picks.Sum(p => p.Quantity);
            // totalPicked holds the line's quantity, and this pick's own quantity is added back
            // because it is being replaced. Example: line quantity 10, picks totalling 7 of which
            // this pick is 3, gives 10 - 7 + 3 = 6 allowed.
            int availableToPick = totalPicked - ticketPicks + pick.Quantity;

            if (quantity > availableToPick)
                return Error.Validation("General.Validation", $"Setting the picked quantity to {quantity} would overpick the line. The line only has {availableToPick} left to pick.");

            int alreadyPacked = pick.PickTicketLine.ConsolidationLines
                .OfType<FulfillableConsolidationLine>()
                .Sum(cl => cl.Packs.Sum(p => p.Quantity));

            // Only fulfillable consolidation lines carry packs here. Example: picks total 7, this
            // pick is 3, packed is 5. A new quantity of 0 gives 4 < 5 and is rejected, while 1
            // gives 5 and passes.
            if (ticketPicks - pick.Quantity + quantity < alreadyPacked)
                return Error.Validation("General.Validation", $"Setting the picked quantity to {quantity} would leave the line with less picked than the {alreadyPacked} already packed against it.");

            pick.Quantity = quantity;
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // The event is published only after the save succeeds, carrying the pick ticket, order
            // and batch ids.
            await _publisher.Publish(
                new PickTicketStateChangedEvent(pick.PickTicketLine.PickTicketId, pick.PickTicketLine.PickTicket.OrderId, pick.PickTicketLine.PickTicket.BatchId))
                .ConfigureAwait(false);

            return Result.Success;
        }
    }
}
