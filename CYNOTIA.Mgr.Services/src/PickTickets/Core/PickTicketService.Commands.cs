using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.PickTickets.Core.Models;

namespace CYNOTIA.Mgr.Services.PickTickets.Core;

public partial class PickTicketService : PickTicketServiceBase, IPickTicketService
{
    #region Assign / Remove Device

    /// <summary>
    /// Assigns a pick ticket to a device by setting its host device ID. Returns Conflict if the pick ticket is on a batch
    /// or is currently active on a device.
    /// </summary>
    public async Task<ErrorOr<Success>> AssignToDeviceAsync(Guid pickTicketId, int deviceId)
    {
        var pickTicket = await _db.PickTickets
            .Include(pt => pt.PickTicketLines)
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
            .ConfigureAwait(false);

        if (pickTicket == null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket.");
        }

        if (pickTicket.BatchId.HasValue)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {pickTicket.PickTicketNumber} is on a batch.");
        }

        // An active line means a device is picking the ticket now, so reassigning it would take
        // the work away from that device.
        if (pickTicket.PickTicketLines.Any(ptl => ptl.PickActive))
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {pickTicket.PickTicketNumber} is active on a device.");
        }

        // The device is kept on each line, not on the ticket; a ticket with no lines saves nothing
        // and still reports success.
        foreach (var line in pickTicket.PickTicketLines)
        {
            line.DeviceId = deviceId;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Removes the device assignment from a pick ticket. Returns Conflict if the pick ticket is on a batch (unless explicitly allowed).
    /// </summary>
    /// <param name="pickTicketId">The ID of the pick ticket.</param>
    /// <param name="allowIfBatched">If true, allows removal even if the pick ticket is on a batch. Defaults to false (blocks removal if on a batch).</param>
    public async Task<ErrorOr<Success>> RemoveFromDeviceAsync(Guid pickTicketId, bool allowIfBatched = false)
    {
        var pickTicket = await _db.PickTickets
            .Include(pt => pt.PickTicketLines)
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
            .ConfigureAwait(false);

        if (pickTicket == null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket.");
        }

        // With allowIfBatched set, a batched ticket is released from its device as well; unlike
        // assigning, there is no active-line check, because this step is what clears PickActive.
        if (!allowIfBatched && pickTicket.BatchId.HasValue)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {pickTicket.PickTicketNumber} is on a batch.");
        }

        foreach (var line in pickTicket.PickTicketLines)
        {
            // PickActive is cleared together with DeviceId so no line stays active without a
            // device.
            line.PickActive = false;
            line.DeviceId = null;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    #endregion

    #region Assign / Remove Cart Type

    /// <summary>
    /// Assigns a cart type to a pick ticket. Returns Conflict if the pick ticket is on a batch
    /// or is currently active on a device.
    /// </summary>
    public async Task<ErrorOr<Success>> AssignToCartTypeAsync(Guid pickTicketId, int cartTypeId)
    {
        var pickTicket = await _db.PickTickets
            .Include(pt => pt.PickTicketLines)
            .Include(pt => pt.PickingProcess)
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
            .ConfigureAwait(false);

        if (pickTicket == null)
        {
            // A missing ticket is reported here as Conflict, not NotFound as in the device
            // methods.
            return Error.Conflict("General.Conflict", $"Could not find pick ticket.");
        }

        // Bulk picking has no compartments, so a cart type cannot apply; this check runs before
        // the batch and active checks, so a bulk ticket always gets the validation error.
        if (pickTicket.PickingProcess?.PickMethod == PickMethod.Bulk)
        {
            return Error.Validation("General.Validation", $"Cannot assign cart type because pick ticket {pickTicket.PickTicketNumber} uses the bulk pick process, which is non-compartmentalized.");
        }

        if (pickTicket.BatchId.HasValue)
        {
            return Error.Conflict("General.Conflict", $"Cannot assign cart type because pick ticket {pickTicket.PickTicketNumber} is on a batch.");
        }

        if (pickTicket.PickTicketLines.Any(ptl => ptl.PickActive))
        {
            return Error.Conflict("General.Conflict", $"Cannot assign cart type because pick ticket {pickTicket.PickTicketNumber} is active on a device.");
        }

        // The cart type is checked only after the ticket checks pass, so ticket errors come first.
        var cartTypeExists = await _db.CartTypes
            .AnyAsync(ct => ct.Id == cartTypeId)
            .ConfigureAwait(false);

        if (!cartTypeExists)
        {
            return Error.Conflict("General.Conflict", $"Could not find cart type.");
        }

        pickTicket.CartTypeId = cartTypeId;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Removes the cart type assignment from a pick ticket. Returns Conflict if the pick ticket is on a batch.
    /// </summary>
    public async Task<ErrorOr<Success>> RemoveCartTypeAsync(Guid pickTicketId)
    {
        var pickTicket = await _db.PickTickets
            .Include(pt => pt.PickTicketLines)
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
            .ConfigureAwait(false);

        if (pickTicket == null)
        {
            return Error.Conflict("General.Conflict", $"Could not find pick ticket.");
        }

        if (pickTicket.BatchId.HasValue)
        {
            return Error.Conflict("General.Conflict", $"Cannot unassign cart type because pick ticket {pickTicket.PickTicketNumber} is on a batch.");
        }

        if (pickTicket.PickTicketLines.Any(ptl => ptl.PickActive))
        {
            return Error.Conflict("General.Conflict", $"Cannot unassign cart type because pick ticket {pickTicket.PickTicketNumber} is active on a device.");
        }

        pickTicket.CartTypeId = null;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    #endregion

    #region Merge Pick Tickets

    /// <summary>
    /// Merges a source pick ticket into a destination pick ticket by their user-facing pick ticket numbers.
    /// Thin wrapper that resolves both numbers to IDs and delegates to <see cref="MergePickTicketsAsync(MergePickTicketsWithIds, string)"/>.
    /// </summary>
    /// <param name="data">The merge request containing source and destination pick ticket numbers, config, and override fields.</param>
    /// <param name="updatedBy">The user performing the operation.</param>
    /// <returns>Success, or an error if either pick ticket is not found or validation fails.</returns>
    public async Task<ErrorOr<Success>> MergePickTicketsAsync(MergePickTicketsWithNames data, string updatedBy)
    {
        // Both tickets are looked up by PickTicketNumber with FirstOrDefault, so if a number is
        // not unique the first match is used.
        var sourcePickTicket = await _db.PickTickets
            .FirstOrDefaultAsync(pt => pt.PickTicketNumber == data.SourcePickTicketNumber)
            .ConfigureAwait(false);

        if (sourcePickTicket == null)
        {
            return Error.NotFound("General.NotFound", "Could not find source pick ticket.");
        }

        var destinationPickTicket = await _db.PickTickets
            .FirstOrDefaultAsync(pt => pt.PickTicketNumber == data.DestinationPickTicketNumber)
            .ConfigureAwait(false);

        if (destinationPickTicket == null)
        {
            return Error.NotFound("General.NotFound", "Could not find destination pick ticket.");
        }

        var withIds = new MergePickTicketsWithIds
        {
            SourceId = sourcePickTicket.Id,
            DestinationId = destinationPickTicket.Id,
            Config = data.Config,
            OverrideFields = data.OverrideFields,
            OverrideLineFields = data.OverrideLineFields,
        };

        // Validation and the actual merge are left to the Id-based overload; this one only turns
        // the numbers into Ids.
        return await MergePickTicketsAsync(withIds, updatedBy);
    }

    #endregion

    #region Split By Unknown Lines

    /// <summary>
    /// Splits a pick ticket's unknown-location lines into a new sibling pick ticket (same order).
    /// If <paramref name="itemMasterIds"/> is null/empty, all unknown lines move. Otherwise only
    /// the lines whose item is in the filter list are moved. The source ticket keeps its
    /// original fields; the new ticket is a copy-template (status Unreleased) holding the moved lines.
    /// </summary>
    public async Task<ErrorOr<Success>> SplitByUnknownLinesAsync(Guid pickTicketId, string updatedBy, IReadOnlyList<int>? itemMasterIds = null)
    {
        // A blank user is refused before any lookup because it is written to the lines, the new
        // ticket and the history log.
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");
        }

        var pickTicket = await _db.PickTickets
            .Include(pt => pt.Order)
            .ThenInclude(o => o.PickTickets)
            .Include(pt => pt.PickTicketLines)
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
            .ConfigureAwait(false);

        if (pickTicket is null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket.");
        }

        var unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

        // A null filter means every unknown-location line moves; an empty list becomes an empty
        // set, which matches nothing and ends in the "no lines to split" error below.
        HashSet<int>? itemFilter = itemMasterIds?.ToHashSet();
        var moved = pickTicket.PickTicketLines
            .Where(ptl => ptl.PickLocationId == unknownLocationId
                          && (itemFilter is null || itemFilter.Contains(ptl.ItemMasterId)))
            .ToList();

        if (moved.Count == 0)
        {
            return Error.Validation("General.Validation", $"Pick ticket {pickTicket.PickTicketNumber} has no unknown-location lines to split.");
        }
        // Moving every line would leave the source ticket empty, so a split must leave at least
        // one line behind.
        if (moved.Count == pickTicket.PickTicketLines.Count)
        {
            return Error.Validation("General.Validation", $"Pick ticket {pickTicket.PickTicketNumber} cannot be split because every line is at the unknown location.");
        }

        var now = DateTime.UtcNow;
        // The new number is one past the highest TicketNumber on the order's tickets, so gaps are
        // never reused; e.g. tickets 1, 2 and 4 give 5 and a PickTicketNumber ending "-PT-5".
        // Order.PickTickets must be loaded (see the ThenInclude above) or Max sees only tickets
        // already tracked.
        var nextTicketNumber = pickTicket.Order.PickTickets.Max(pt => pt.TicketNumber) + 1;
        var newPickTicket = new PickTicket
        {
            TicketNumber = nextTicketNumber,
            PickTicketNumber = $"{pickTicket.Order.OrderNumber}-PT-{nextTicketNumber}",
            Status = PickTicketStatus.Available,
            ShortageResidue = pickTicket.ShortageResidue,
            Sequence = pickTicket.Sequence,
            Notes = pickTicket.Notes,
            CustomField1 = pickTicket.CustomField1,
            CustomField2 = pickTicket.CustomField2,
            CustomField3 = pickTicket.CustomField3,
            CustomField4 = pickTicket.CustomField4,
            CustomField5 = pickTicket.CustomField5,
            OrderId = pickTicket.OrderId,
            BatchId = pickTicket.BatchId,
            PickingProcessId = pickTicket.PickingProcessId,
            FacilityId = pickTicket.FacilityId,
            UpdatedBy = updatedBy,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };
        _db.PickTickets.Add(newPickTicket);

        foreach (var line in moved)
        {
            // The new ticket's Id is read before the first save, so this relies on the Id being
            // set when the entity is added rather than by the database; otherwise the lines would
            // point at an empty Guid.
            line.PickTicketId = newPickTicket.Id;
            line.UpdatedBy = updatedBy;
            line.UpdatedDateTime = now;
        }

        // The ticket and moved lines are saved before the history log is added, so a failure here
        // leaves no log entry; the two saves are separate, so a failure at the second leaves the
        // split in place without its log.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.PickTicketCreated,
            OrderNumber = newPickTicket.PickTicketNumber,
            RecordDateTime = now,
            CustomField1 = newPickTicket.CustomField1,
            CustomField2 = newPickTicket.CustomField2,
            CustomField3 = newPickTicket.CustomField3,
            CustomField4 = newPickTicket.CustomField4,
            CustomField5 = newPickTicket.CustomField5?.ToString(),
            User = updatedBy
        });

        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Events go out only after both saves, one for each ticket, so subscribers see the source
        // with fewer lines and the new ticket already stored.
        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId)).ConfigureAwait(false);
        await _publisher.Publish(new PickTicketStateChangedEvent(newPickTicket.Id, newPickTicket.OrderId, newPickTicket.BatchId)).ConfigureAwait(false);

        return Result.Success;
    }

    #endregion

    #region Delete

    /// <summary>
    /// Deletes a pick ticket and all of its child pick ticket lines. Returns Conflict if the pick ticket
    /// is on a batch or if any of its lines are active on a device. Returns NotFound if the pick ticket
    /// does not exist. Delegates to the collection-based <see cref="DeleteAsync(IEnumerable{Guid}, string?)"/>
    /// overload for the actual cascade.
    /// </summary>
    /// <param name="pickTicketId">The ID of the pick ticket to delete.</param>
    /// <param name="deletedBy">The user performing the deletion (for history logging).</param>
    /// <returns>Success, or an error if not found or validation fails.</returns>
    public async Task<ErrorOr<Success>> DeleteAsync(Guid pickTicketId, string? deletedBy = null)
    {
        var pickTicket = await _db.PickTickets
            .Include(oh => oh.PickTicketLines)
            .FirstOrDefaultAsync(o => o.Id == pickTicketId)
            .ConfigureAwait(false);

        if (pickTicket is null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket.");
        }

        // Only the active-line check is made here; the batch check is left to the collection
        // overload, which runs its core with skipPrecheck set.
        if (pickTicket.PickTicketLines.Any(od => od.PickActive))
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {pickTicket.PickTicketNumber} is active on a device.");
        }

        // The collection overload's result is returned unchanged, including its NotFound or
        // Conflict errors.
        return await DeleteAsync([pickTicketId], deletedBy).ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes multiple pick tickets and all of their child pick ticket lines. Returns Conflict if any pick ticket
    /// is on a batch or if any of its lines are active on a device. Returns NotFound if any pick ticket does not exist.
    /// </summary>
    /// <param name="pickTicketIds">The IDs of the pick tickets to delete.</param>
    /// <param name="deletedBy">The user performing the deletion (for history logging).</param>
    /// <returns>Success, or an error if any pick ticket is not found or validation fails.</returns>
    public async Task<ErrorOr<Success>> DeleteAsync(System.Collections.Generic.IEnumerable<Guid> pickTicketIds, string? deletedBy = null)
        => await DeletePickTicketsCoreAsync(pickTicketIds, deletedBy, skipPrecheck: true).ConfigureAwait(false);

    /// <summary>
    /// Deletes a single child pick ticket line, and deletes the parent pick ticket if it would be left with no lines.
    /// Returns Conflict if the line is active on a device or the parent pick ticket is on a batch.
    /// </summary>
    /// <param name="pickTicketLineId">The ID of the pick ticket line to delete.</param>
    /// <param name="deletedBy">The user performing the deletion (for history logging).</param>
    /// <returns>Success, or an error if not found or validation fails.</returns>
    public async Task<ErrorOr<Success>> DeleteLineAsync(Guid pickTicketLineId, string? deletedBy = null)
    {
        var parentPickTicketId = await _db.PickTicketLines
            .Where(ptl => ptl.Id == pickTicketLineId)
            .Select(ptl => (Guid?)ptl.PickTicketId)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        // The projection to Guid? makes a missing line come back as null instead of an empty Guid,
        // so not-found is told apart from a real parent.
        if (parentPickTicketId is not Guid parentId)
        {
            return Error.NotFound("General.NotFound", "A pick ticket line with the provided ID could not be found.");
        }

        // The line is deleted first and the parent is checked afterwards; any error from the line
        // service is returned as it is and the parent stays.
        var deleteLineResult = await _pickTicketLineService.DeleteAsync(pickTicketLineId).ConfigureAwait(false);
        if (deleteLineResult.IsError)
        {
            return deleteLineResult.Errors;
        }

        // The parent is deleted only when it has no lines left; deleting it goes through the
        // single-ticket overload, which still refuses when a line is active on a device.
        var hasRemainingLines = await _db.PickTicketLines
            .AnyAsync(ptl => ptl.PickTicketId == parentId)
            .ConfigureAwait(false);

        if (hasRemainingLines)
        {
            return Result.Success;
        }

        return await DeleteAsync(parentId, deletedBy).ConfigureAwait(false);
    }

    #endregion
}
