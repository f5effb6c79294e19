/*
 * Moves one unbatched pick ticket to another active facility. It first checks the caller, the
 * ticket, the target facility and the batch state. It then resets picks, clears the lines' pick
 * locations, saves the new facility id and publishes a state-changed event.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using ErrorOr;

using LinqKit;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;

namespace CYNOTIA.Mgr.Services.PickTickets.Core {
  public partial class PickTicketService : PickTicketServiceBase, IPickTicketService {
    public async Task<ErrorOr.ErrorOr<Success>> MoveToFacilityAsync(Guid pickTicketId, Guid newFacilityId, string updatedBy) {
      if (string.IsNullOrWhiteSpace(updatedBy))
        return Error.Validation("General.Validation", "User associated with the operation can't be blank.");

      var pickTicket = await _db.PickTickets.FirstOrDefaultAsync(pt => pt.Id == pickTicketId).ConfigureAwait(false);
      if (pickTicket == null)
        return Error.NotFound("General.NotFound", "Can't find pick ticket.");

      // Moving a ticket to its current facility is rejected, not treated as a no-op.
      if (pickTicket.FacilityId == newFacilityId)
        return Error.Validation("General.Validation", $"Pick ticket {pickTicket.PickTicketNumber} is already assigned to the requested facility.");

      // Only tickets that are not on a batch can move, so the BatchId in the published event is
      // always null.
      if (pickTicket.BatchId.HasValue)
        return Error.Validation("General.Validation", $"Cannot change the facility of pick ticket {pickTicket.PickTicketNumber} because it is on a batch. Remove it from the batch first.");

      // An untracked projection reads only the fields the checks need, so the facility entity is
      // not attached to the context.
      var destinationFacility = await _db.Facilities.AsNoTracking().Where(f => f.Id == newFacilityId)
                                .Select(f => new {
                                  f.Id,
                                  f.Name,
                                  f.IsActive
                                })
                                .FirstOrDefaultAsync()
                                .ConfigureAwait(false);
      if (destinationFacility == null)
        return Error.NotFound("General.NotFound", "Can't find destination facility.");

      if (!destinationFacility.IsActive)
        return Error.Validation("General.Validation", $"Facility '{destinationFacility.Name}' is not active.");

      // Picks are reset before lines and facility change. If the reset fails, nothing else is
      // changed.
      var resetResult = await ResetPicksAsync(pickTicketId, updatedBy).ConfigureAwait(false);
      if (resetResult.IsError)
        return resetResult.Errors;

      // ExecuteUpdateAsync runs in the database at once and does not wait for SaveChangesAsync. If
      // the later save fails, the line pick locations are already cleared.
      await _db.PickTicketLines
               .Where(ptl => ptl.PickTicketId == pickTicketId && ptl.PickLocationId != null)
               .ExecuteUpdateAsync(x => x
                 .SetProperty(ptl => ptl.PickLocationId, (int?)null))
               .ConfigureAwait(false);

      // The ticket was loaded with tracking, so setting FacilityId here is enough for
      // SaveChangesAsync to write it.
      pickTicket.FacilityId = newFacilityId;
      await _db.SaveChangesAsync().ConfigureAwait(false);

      await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id,
                                                               pickTicket.OrderId,
                                                               pickTicket.BatchId))
                      .ConfigureAwait(false);

      // Success carries no data, and callers only check IsError.
      return default(Success);
    }
  }
}
