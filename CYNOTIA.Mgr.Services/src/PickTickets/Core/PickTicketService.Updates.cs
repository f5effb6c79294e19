/*
 * Applies state and field changes to single pick tickets loaded through _db, each method reading
 * the ticket, checking its guards in a fixed order and returning an ErrorOr that carries a
 * validation, not-found or conflict error instead of throwing. Changes are written with
 * SaveChangesAsync. In the hold, release and batch-removal paths, events go out through _publisher
 * only after that save, so handlers read the committed state. The bulk hold and release handle
 * each requested id on its own, save once, and return the ids they left unchanged rather than
 * failing the whole call. A ticket with any line flagged PickActive counts as worked on a device
 * and is refused by hold, process changes, batch removal and facility change.
 */
namespace CYNOTIA.Mgr.Services.PickTickets.Core;

using Abst.Events.PickTickets;
using Cmn.Dom.Entities;
using Dom.Entities;
using Dom.Entities.Abstract;
using Dom.Entities.Enums;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Mgr.Services.Abst.Events.PickTicketBatches;

public partial class PickTicketService : PickTicketServiceBase, IPickTicketService
{
    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<Success>> HoldAsync(Guid pickTicketId, string updatedBy)
    {
        // The user is checked before any query, so a blank user never touches the database.
        if (string.IsNullOrWhiteSpace(updatedBy)) { return Error.Validation("General.Validation", "User associated with the operation can't be blank."); }

        // The lines are loaded because the PickActive guard below reads them.
        var pickTicket = await _db.PickTickets.Include(pt => pt.PickTicketLines)
                                              .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
                                              .ConfigureAwait(false);

        if (pickTicket == null) { return Error.NotFound("General.NotFound", "Can't find pick ticket."); }
        // A ticket already on hold returns success with no save and no event, so repeating the
        // call is harmless.
        if (pickTicket.Status == PickTicketStatus.OnHold) { return Result.Success; }
        // This runs after the on-hold check, so an on-hold ticket with an active line still
        // returns success rather than a conflict.
        if (pickTicket.PickTicketLines.Any(ptl => ptl.PickActive)) { return Error.Conflict("General.Conflict", $"PickTicket, '{pickTicket.PickTicketNumber}', is active on a device and can't have its status changed."); }

        ApplyHold(pickTicket, updatedBy);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId)).ConfigureAwait(false);

        return Result.Success;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<IReadOnlyList<Guid>>> HoldAsync(IReadOnlyList<Guid> pickTicketIds, string updatedBy)
    {
        // Holds every requested id that was not held: ids with no matching ticket, tickets already
        // on hold, and tickets active on a device. This list is the method's result.
        var skippedPickTickets = new List<Guid>();
        var heldPickTickets = new List<PickTicket>();

        if (string.IsNullOrWhiteSpace(updatedBy)) { return Error.Validation("General.Validation", "User associated with the operation can't be blank."); }

        // One query fetches all requested tickets with their lines. Ids with no row are simply
        // absent from the list and are caught in the loop.
        var pickTickets = await _db.PickTickets.Include(pt => pt.PickTicketLines)
                                               .Where(pt => pickTicketIds.Contains(pt.Id))
                                               .ToListAsync()
                                               .ConfigureAwait(false);

        // The loop walks the requested ids rather than the loaded rows, so missing ids can be
        // reported and the skipped list follows the input order.
        foreach (var id in pickTicketIds)
        {
            var ptIndex = pickTickets.FindIndex(ot => ot.Id == id);

            if (ptIndex < 0)
            {
                skippedPickTickets.Add(id);
                continue;
            }

            var pickTicket = pickTickets[ptIndex];

            // Both cases are reported the same way, so callers can't tell an already-held ticket
            // from one active on a device.
            if (pickTicket.Status == PickTicketStatus.OnHold || pickTicket.PickTicketLines.Any(ptl => ptl.PickActive))
            {
                skippedPickTickets.Add(id);
                continue;
            }

            ApplyHold(pickTicket, updatedBy);

            // Events are collected here and published only after the single save below, so
            // handlers see the held status.
            heldPickTickets.Add(pickTicket);
        }

        // The save runs even when nothing was held. An empty id list queries nothing and returns
        // an empty list.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        foreach (var pickTicket in heldPickTickets)
        {
            await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId)).ConfigureAwait(false);
        }

        // Example: ids [A, B, C], with A available, B on hold and C not in the database, holds A,
        // publishes one event and returns [B, C]. The call succeeds even when every id is skipped.
        return skippedPickTickets;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<Success>> ReleaseAsync(Guid pickTicketId, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) { return Error.Validation("General.Validation", "User associated with the operation can't be blank."); }

        // Lines are not loaded because release has no PickActive guard.
        var pickTicket = await _db.PickTickets.FirstOrDefaultAsync(oh => oh.Id == pickTicketId).ConfigureAwait(false);

        if (pickTicket == null) { return Error.NotFound("General.NotFound", "Can't find pick ticket."); }
        // Any status other than OnHold returns success with no change, whereas the bulk release
        // reports such ids as skipped.
        if (pickTicket.Status != PickTicketStatus.OnHold) { return Result.Success; }

        // A released ticket always becomes Available, whatever status it had before the hold.
        pickTicket.Status = PickTicketStatus.Available;
        await _db.SaveChangesAsync().ConfigureAwait(false);

        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId)).ConfigureAwait(false);

        // The history entry is added after the event and written by a second save, so the status
        // change is already committed by the time this entry is stored.
        AddReleaseHistoryLog(pickTicket, updatedBy);

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<IReadOnlyList<Guid>>> ReleaseAsync(IReadOnlyList<Guid> pickTicketIds, string updatedBy)
    {
        var skippedPickTickets = new List<Guid>();
        var releasedPickTickets = new List<PickTicket>();

        if (string.IsNullOrWhiteSpace(updatedBy)) { return Error.Validation("General.Validation", "User associated with the operation can't be blank."); }

        // Unlike the bulk hold, lines are not included, since no PickActive check is made.
        var pickTickets = await _db.PickTickets.Where(pt => pickTicketIds.Contains(pt.Id)).ToListAsync().ConfigureAwait(false);

        foreach (var id in pickTicketIds)
        {
            var ptIndex = pickTickets.FindIndex(ot => ot.Id == id);

            if (ptIndex < 0)
            {
                skippedPickTickets.Add(id);
                continue;
            }

            var pickTicket = pickTickets[ptIndex];

            // A duplicated id is released on its first pass and then skipped, because its status
            // is now Available. For example, [A, A] with A on hold releases A once and returns
            // [A].
            if (pickTicket.Status != PickTicketStatus.OnHold)
            {
                skippedPickTickets.Add(id);
                continue;
            }

            pickTicket.Status = PickTicketStatus.Available;
            // As in the bulk hold, events are published after the one save at the end of the
            // method.
            releasedPickTickets.Add(pickTicket);

            // History entries are added inside the loop and stored by the same single save as the
            // status changes.
            AddReleaseHistoryLog(pickTicket, updatedBy);
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        foreach (var pickTicket in releasedPickTickets)
        {
            await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId)).ConfigureAwait(false);
        }

        return skippedPickTickets;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<Success>> ChangeSequenceAsync(Guid pickTicketId, int sequence)
    {
        // There is no user, status or range check here. Any int is stored as given and no event is
        // published.
        var pickTicket = await _db.PickTickets.FirstOrDefaultAsync(o => o.Id == pickTicketId).ConfigureAwait(false);

        if (pickTicket == null) { return Error.NotFound("General.NotFound", "Can't find pick ticket."); }

        pickTicket.Sequence = sequence;
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<Success>> SetPickingProcessAsync(Guid pickTicketId, Guid pickingProcessId, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) { return Error.Validation("General.Validation", "User associated with the operation can't be blank."); }

        var pickTicket = await _db.PickTickets
                                  .Include(pt => pt.PickTicketLines)
                                  .FirstOrDefaultAsync(o => o.Id == pickTicketId)
                                  .ConfigureAwait(false);

        if (pickTicket == null) { return Error.NotFound("General.NotFound", "Can't find pick ticket."); }

        // Read without tracking because only its Id and PickMethod are used. The picking process
        // itself is never modified.
        var pickingProcess = await _db.PickingProcesses
                                      .AsNoTracking()
                                      .FirstOrDefaultAsync(op => op.Id == pickingProcessId)
                                      .ConfigureAwait(false);

        if (pickingProcess == null) { return Error.NotFound("General.NotFound", "Could not find picking process."); }
        // The guards run in order: status first, then device activity, then batch, then cart type.
        // A ticket failing several of them gets only the first error.
        if (pickTicket.Status != PickTicketStatus.Available) { return Error.Conflict("General.Conflict", "Cannot update the Picking Process of a Pick Ticket that is not Available."); }
        if (pickTicket.PickTicketLines.Any(ptl => ptl.PickActive)) { return Error.Conflict("General.Conflict", "Cannot update the Picking Process of a Pick Ticket that is active on a device."); }
        if (pickTicket.BatchId is not null) { return Error.Conflict("General.Conflict", "Cannot update the Picking Process of a Pick Ticket that is on a batch."); }
        // A ticket that has a cart type may not take a process whose pick method is Single. Any
        // other pick method, or no cart type, passes.
        if (pickTicket.CartTypeId is not null && pickingProcess.PickMethod == PickMethod.Single)
        {
            return Error.Conflict("General.Conflict", $"Cannot set to an picking process with a single pick method while assigned to a Cart Type (PickTicket: {pickTicket.PickTicketNumber}");
        }

        pickTicket.PickingProcessId = pickingProcess.Id;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<Success>> SetAllocationProcessAsync(Guid pickTicketId, Guid allocationProcessId, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) { return Error.Validation("General.Validation", "User associated with the operation can't be blank."); }

        var pickTicket = await _db.PickTickets
                                  .Include(pt => pt.PickTicketLines)
                                  .FirstOrDefaultAsync(o => o.Id == pickTicketId)
                                  .ConfigureAwait(false);

        if (pickTicket == null) { return Error.NotFound("General.NotFound", "Can't find pick ticket."); }

        // Only the existence of the allocation process is checked; nothing from it is loaded.
        var allocationProcess = await _db.AllocationProcesses.AnyAsync(ap => ap.Id == allocationProcessId).ConfigureAwait(false);

        if (!allocationProcess) { return Error.NotFound("General.NotFound", "Could not find allocation process."); }

        if (pickTicket.Status != PickTicketStatus.Available) { return Error.Conflict("General.Conflict", "Cannot update the Allocation Process of a Pick Ticket that is not Available."); }
        if (pickTicket.PickTicketLines.Any(ptl => ptl.PickActive)) { return Error.Conflict("General.Conflict", "Cannot update the Allocation Process of a Pick Ticket that is active on a device."); }

        // Unlike SetPickingProcessAsync, this method also records the user and the UTC time on the
        // ticket.
        pickTicket.AllocationProcessId = allocationProcessId;

        pickTicket.UpdatedBy = updatedBy;
        pickTicket.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<Success>> SetNoteAsync(Guid pickTicketId, string? notes)
    {
        // A null note clears the field. No status check is made and no event is published.
        var pickTicket = await _db.PickTickets.FirstOrDefaultAsync(o => o.Id == pickTicketId).ConfigureAwait(false);

        if (pickTicket == null) { return Error.NotFound("General.NotFound", "Can't find pick ticket."); }

        pickTicket.Notes = notes;
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<Success>> SetCustomFieldAsync(Guid pickTicketId, string? value, string customField)
    {
        var pickTicket = await _db.PickTickets.FirstOrDefaultAsync(o => o.Id == pickTicketId).ConfigureAwait(false);

        if (pickTicket == null) { return Error.NotFound("General.NotFound", "Can't find pick ticket."); }

        // The match is an exact, case-sensitive string comparison. An unrecognised name changes no
        // field, yet the save still runs and the method returns success.
        switch (customField)
        {
            case "setCustomField1":
                pickTicket.CustomField1 = value;
                break;
            case "setCustomField2":
                pickTicket.CustomField2 = value;
                break;
            case "setCustomField3":
                pickTicket.CustomField3 = value;
                break;
            case "setCustomField4":
                pickTicket.CustomField4 = value;
                break;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<Success>> ClearCustomFieldAsync(Guid pickTicketId, string customField)
    {
        var pickTicket = await _db.PickTickets.FirstOrDefaultAsync(o => o.Id == pickTicketId).ConfigureAwait(false);

        if (pickTicket == null) { return Error.NotFound("General.NotFound", "Can't find pick ticket."); }

        // Same pattern as SetCustomFieldAsync, but with the clear-prefixed names. An unknown name
        // leaves every field unchanged and still returns success.
        switch (customField)
        {
            case "clearCustomField1":
                pickTicket.CustomField1 = null;
                break;
            case "clearCustomField2":
                pickTicket.CustomField2 = null;
                break;
            case "clearCustomField3":
                pickTicket.CustomField3 = null;
                break;
            case "clearCustomField4":
                pickTicket.CustomField4 = null;
                break;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<Success>> RemoveFromBatchAsync(Guid pickTicketId, string updatedBy)
    {
        // Batch is included only to read its name for the history entry.
        var pickTicket = await _db.PickTickets
                                  .Include(pt => pt.PickTicketLines)
                                  .Include(pt => pt.Batch)
                                  .FirstOrDefaultAsync(oh => oh.Id == pickTicketId)
                                  .ConfigureAwait(false);

        if (pickTicket is null) { return Error.NotFound("General.NotFound", "Can't find pick ticket."); }
        if (pickTicket.PickTicketLines.Any(o => o.PickActive)) { return Error.Conflict("General.Conflict", $"Pick ticket {pickTicket.PickTicketNumber} is actively being worked on."); }

        // The batch id and name are captured before the foreign keys are cleared, because the
        // history entry and the batch event need them afterwards.
        var batchId = pickTicket.BatchId;
        var batchName = pickTicket.Batch?.Name;

        // A ticket that is not on a batch still goes through all of this. It is reset and logged,
        // but no batch event is published.
        pickTicket.BatchId = null;
        pickTicket.CartCompartmentId = null;
        pickTicket.CartTypeId = null;

        // This save runs before ResetPicksAsync, so the state event published there carries a null
        // BatchId.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // ResetPicksAsync looks the ticket up again in the same context and publishes
        // PickTicketStateChangedEvent. Its returned ErrorOr is not inspected here.
        await ResetPicksAsync(pickTicketId, updatedBy).ConfigureAwait(false);

        // One timestamp fills both DateTime1 and RecordDateTime, so the two always match.
        var date = DateTime.UtcNow;

        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.RemoveFromBatch,
            OrderNumber = pickTicket.PickTicketNumber,
            DateTime1 = date,
            RecordDateTime = date,
            User = updatedBy,
            Batch = batchName
        });

        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The batch event goes out only after the history save, and only if the ticket had been on
        // a batch.
        if (batchId.HasValue)
        {
            await _publisher.Publish(new PickTicketBatchStateChangedEvent(batchId.Value)).ConfigureAwait(false);
        }

        return Result.Success;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<Success>> ResetPicksAsync(Guid pickTicketId, string updatedBy, bool resetPacks = false)
    {
        // No user check or device-activity check is made before resetting.
        var pickTicket = await _db.PickTickets.FirstOrDefaultAsync(oh => oh.Id == pickTicketId).ConfigureAwait(false);

        if (pickTicket is null) { return Error.NotFound("General.NotFound", "Could not find pick ticket"); }

        var hasPacked    = pickTicket.Status == PickTicketStatus.Complete;
        var hasCompleted = hasPacked
                        || pickTicket.Status == PickTicketStatus.InProgress
                        || pickTicket.Status == PickTicketStatus.InProgress
                        || pickTicket.Status == PickTicketStatus.InProgress
                        || pickTicket.Status == PickTicketStatus.InProgress
                        || pickTicket.Status == PickTicketStatus.InProgress;

        // The flags are collected here but not passed on; ResetPicksForPickTicketAsync receives
        // the ticket id, the user and resetPacks.
        var sql = new
                  {
                      PickTicketId = pickTicketId,
                      hasPacked,
                      hasCompleted,
                      updatedBy
                  };

        // The reset itself is done by ResetPicksForPickTicketAsync. Its errors are returned
        // unchanged, and the state event is published only when it succeeds.
        var reset = await ResetPicksForPickTicketAsync(pickTicketId, updatedBy, resetPacks).ConfigureAwait(false);
        if (reset.IsError) { return reset.Errors; }

        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId)).ConfigureAwait(false);

        return Result.Success;
    }

    //--------------------------------------------------------------------------------------------------
    public async Task<ErrorOr<Success>> ChangeFacilityAsync(Guid pickTicketId, Guid newFacilityId, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) { return Error.Validation("General.Validation", "User associated with the operation can't be blank."); }

        var pickTicket = await _db.PickTickets
                                  .Include(pt => pt.PickTicketLines)
                                  .Include(pt => pt.Order)
                                  .Include(pt => pt.Batch)
                                  .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
                                  .ConfigureAwait(false);

        if (pickTicket is null) { return Error.NotFound("General.NotFound", "Can't find pick ticket."); }
        // This compares enum values, so any status declared after Available is refused. Reordering
        // PickTicketStatus changes which tickets can move.
        if (pickTicket.Status > PickTicketStatus.Available) { return Error.Conflict("General.Conflict", "Cannot change the facility of a Pick Ticket that is already active."); }
        if (pickTicket.PickTicketLines.Any(ptl => ptl.PickActive)) { return Error.Conflict("General.Conflict", "Cannot change the facility of a Pick Ticket that is active on a device."); }
        // Moving to the ticket's current facility succeeds before the facility lookup, so nothing
        // is moved and nothing is checked.
        if (pickTicket.FacilityId == newFacilityId) { return Result.Success; }

        // Only the existence of the target facility is checked here.
        var facilityExists = await _db.Facilities.AnyAsync(f => f.Id == newFacilityId).ConfigureAwait(false);
        if (facilityExists is false) { return Error.NotFound("General.NotFound", "Can't find facility."); }

        // MoveToFacilityAsync does the whole move and publishes the state event.
        var moved = await MoveToFacilityAsync(pickTicketId, newFacilityId, updatedBy).ConfigureAwait(false);
        // Errors from the move are passed back to the caller as they are.
        if (moved.IsError) { return moved.Errors; }

        return Result.Success;
    }
}
