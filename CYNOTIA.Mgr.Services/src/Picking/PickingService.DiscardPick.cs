/*
 * Moves unfinished pick-ticket lines named by exception lines onto other tickets, then deletes
 * source tickets left empty. Matched lines split into two groups: partially picked lines, when
 * splitting is requested, go through CompleteSplitPickAsync, and all others are grouped by order
 * onto one new stub ticket per order. Each phase collects its errors and returns them all before
 * the next phase starts, so line reassignment and ticket deletion only happen when every lookup,
 * split and stub creation succeeded. The final moves and the deletion are bulk statements run
 * directly against the database.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Locations.Models;
using CYNOTIA.Mgr.Services.Picking.Models;
using CYNOTIA.Mgr.Services.Users;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{
    /// <summary>
    /// Returns every error from the first phase that has any; returns success only after lines are
    /// reassigned and empty tickets are removed.
    /// </summary>
    public async Task<ErrorOr<Success>> DiscardPickAsync(List<PickExceptionLine> pickExceptionLines,
        int userId, bool splitPartialPicks, CancellationToken ctx = default)
    {
        List<Error> errors = [];
        // These are the source tickets of moved lines; each is deleted at the end only if it has
        // no lines left.
        var pickTicketsToPotentiallyDeleteIds = new HashSet<Guid>();
        // Maps an order id to the line ids that move to that order's new stub ticket.
        Dictionary<Guid, List<Guid>> orderLineIds = [];
        // Keyed by line id, so a line matched by two exception lines is split only once.
        Dictionary<Guid, (Guid pickTicketId, Guid lineId, int? deviceId)> partialLinesByLineId = [];
        foreach (var exceptionLine in pickExceptionLines)
        {
            // Picked and PickedWithShortPicks lines are excluded, so only lines not in those states are
            // moved.
            var lineQuery = _db.PickTicketLines.AsNoTracking()
                .Include(pt => pt.PickTicket)
                .Where(l => l.PickStatus != PickStatus.Picked && l.PickStatus != PickStatus.PickedWithShortPicks);

            // Without a LineId, a line is matched by ticket, item and pick location, which can
            // match several lines.
            if (!exceptionLine.LineId.HasValue)
                lineQuery = lineQuery
                    .Where(ptl => ptl.PickTicketId == exceptionLine.PickTicketId &&
                                  ptl.ItemMasterId == exceptionLine.ItemId &&
                                  ptl.PickLocationId == exceptionLine.CurrentLocationId);
            else
                lineQuery = lineQuery.Where(ptl => exceptionLine.LineId != null && ptl.Id == exceptionLine.LineId);

            var lines = await lineQuery
                .Select(l => new
                {
                    OrderId = l.PickTicket.OrderId,
                    PickTicketId = l.PickTicketId,
                    LineId = l.Id,
                    l.PickStatus,
                    l.DeviceId
                })
                .ToArrayAsync()
                .ConfigureAwait(false);

            // A miss adds an error but the loop continues, so every unmatched exception line is
            // reported together.
            if (lines.Length == 0)
                errors.Add(Error.NotFound(description: "No lines not found for pick ticket."));
            else
                //Check the pick status, if it is in process (1) and splitPartialPicks is true then process the
                //split of the partial pick to not make a mess with the current one, the user wants to return it
                foreach (var pickTicket in lines)
                {
                    // When splitPartialPicks is false, partially picked lines join the move group
                    // like any other unfinished line.
                    if (pickTicket.PickStatus == PickStatus.PartiallyPicked && splitPartialPicks)
                    {
                        // Keyed by line, so every in-process line of the same order is split.
                        partialLinesByLineId[pickTicket.LineId] =
                            (pickTicket.PickTicketId, pickTicket.LineId, pickTicket.DeviceId);
                    }
                    else
                    {
                        pickTicketsToPotentiallyDeleteIds.Add(pickTicket.PickTicketId);
                        if (!orderLineIds.ContainsKey(pickTicket.OrderId))
                            orderLineIds[pickTicket.OrderId] = [];
                        orderLineIds[pickTicket.OrderId].Add(pickTicket.LineId);
                    }
                }
        }

        // Stops on lookup errors before any split, stub creation or write happens.
        if (errors.Count != 0)
            return errors;

        Dictionary<Guid, List<Guid>> newOrderPickTicketIds = [];
        if (partialLinesByLineId.Count != 0 && splitPartialPicks)
        {
            foreach (var kvp in partialLinesByLineId)
            {
                // A line with no device is passed with DeviceId 0.
                var result = await CompleteSplitPickAsync(new CompletePick
                {
                    PickTicketId = kvp.Value.Item1,
                    LineId = kvp.Value.Item2,
                    UserId = userId,
                    DeviceId = kvp.Value.Item3 ?? 0
                });

                if (result.IsError)
                {
                    errors.AddRange(result.Errors);
                    continue;
                }

                var pickTicketId = result.Value.PickTicketId;
                var lineId = result.Value.LineId;
                // A split result that lacks either id adds no error and moves nothing for that
                // line.
                if (pickTicketId.HasValue && lineId.HasValue)
                {
                    if (!newOrderPickTicketIds.ContainsKey(pickTicketId.Value))
                        newOrderPickTicketIds[pickTicketId.Value] = [];
                    newOrderPickTicketIds[pickTicketId.Value].Add(lineId.Value);
                }
            }
        }

        if (errors.Count != 0)
            return errors;

        // The user name is needed to create the stub tickets below.
        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound(description: "Could not get user.");

        foreach (var item in orderLineIds)
        {
            // Creates one stub per order; for example, three lines of one order taken from two
            // tickets all land on a single new ticket.
            var createRes = await _pickTicketCreateService.CreateStubAsync(item.Key, user.UserName!, false)
                .ConfigureAwait(false);
            if (createRes.IsError)
            {
                errors.AddRange(createRes.Errors);
                continue;
            }

            // If a stub id matches a ticket returned by a split, the lines are merged under that
            // one key.
            if (!newOrderPickTicketIds.ContainsKey(createRes.Value))
                newOrderPickTicketIds[createRes.Value] = [];
            newOrderPickTicketIds[createRes.Value].AddRange(item.Value);
        }

        if (errors.Count != 0)
            return errors;

        // Runs one bulk update per target ticket, setting PickTicketId on all of that ticket's
        // listed lines at once.
        foreach (var kvp in newOrderPickTicketIds)
            await _db.PickTicketLines
                .Where(od => kvp.Value.Contains(od.Id))
                .ExecuteUpdateAsync(setters =>
                    setters.SetProperty(od => od.PickTicketId, kvp.Key))
                .ConfigureAwait(false);

        // Only tickets that gave up lines in the move group are checked; a ticket that still holds
        // picked lines is kept.
        await _db.PickTickets
            .Where(o => pickTicketsToPotentiallyDeleteIds.Contains(o.Id) && !o.PickTicketLines.Any())
            .ExecuteDeleteAsync()
            .ConfigureAwait(false);

        return Result.Success;
    }
}
