using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Carts;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{
    #region Change Cart

    /// <summary>
    /// Moves the in-progress lines of a pick ticket to cartId and returns the ticket id. A ticket
    /// that is not found is not an error: both checks are skipped and the line query finds nothing,
    /// so the id comes back unchanged.
    /// </summary>
    public async Task<ErrorOr<Guid>> ChangePickTicketCartAsync(Guid pickTicketId, int cartId)
    {
        var pickTicket = await _db.PickTickets.AsNoTracking()
            .Where(pt => pt.Id == pickTicketId)
            .Select(pt => new { pt.BatchId, pt.PickingProcessId })
            .FirstOrDefaultAsync().ConfigureAwait(false);

        // Tickets inside a batch are refused before any line is touched, so nothing is split or
        // saved.
        if (pickTicket is not null && pickTicket.BatchId.HasValue)
            return Error.Conflict("General.Conflict", "Cannot change carts mid-batch.");

        // the new cart must be allowed by the pick ticket's picking process
        if (pickTicket is not null)
        {
            // Only the ticket's own picking process is checked. Any error from the cart rules is
            // returned as it stands.
            var cartAllowed = await CartPickingProcessRules.EnsureCartAllowsAsync(_db, cartId, [pickTicket.PickingProcessId]).ConfigureAwait(false);
            if (cartAllowed.IsError)
                return cartAllowed.Errors;
        }

        // Lines already on cartId are left out, so calling this again for the same cart splits
        // nothing new.
        var lines = await _db.PickTicketLines
            .Include(ptl => ptl.Picks)
            .Where(ptl => ptl.PickTicketId == pickTicketId && ptl.PickStatus == PickStatus.PartiallyPicked && ptl.CurrentCartId != cartId)
            .ToListAsync().ConfigureAwait(false);

        // Nothing to move means nothing to save, and the call still counts as a success.
        if (lines.Count == 0)
            return pickTicketId;

        // split lines in progress: close the picked part, reopen the remainder as a new line
        foreach (var line in lines)
        {
            if (line.PickStatus != PickStatus.PartiallyPicked)
                continue;

            // The picked quantity is the sum of the recorded picks. Example: a line of 10 with
            // picks of 3 and 4 gives pickedQty 7 and remainingQty 3. With no picks, pickedQty is 0
            // and the new line carries the full 10.
            var pickedQty = line.Picks.Sum(p => p.Quantity);
            var remainingQty = line.Quantity - pickedQty;

            // The new line keeps the line number, order line, item and location, and starts Open
            // and active. CurrentCartId is set to the new cart.
            var remainingLine = new PickTicketLine
            {
                LineNumber = line.LineNumber,
                Quantity = remainingQty,
                PickTicketId = line.PickTicketId,
                OrderLineId = line.OrderLineId,
                PickStatus = PickStatus.NotPicked,
                ItemMasterId = line.ItemMasterId,
                PickLocationId = line.PickLocationId,
                CurrentCartId = cartId,
                PickActive = true
            };
            _db.PickTicketLines.Add(remainingLine);

            // The original line is closed at the picked quantity, so the two lines together still
            // add up to the quantity first asked for.
            line.Quantity = pickedQty;
            line.PickStatus = PickStatus.Picked;
            line.PickingCompletedUtc = DateTime.UtcNow;

            // Changes are saved once per line. A failure partway leaves the lines handled before
            // it already split.
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return pickTicketId;
    }

    #endregion Change Cart
}
