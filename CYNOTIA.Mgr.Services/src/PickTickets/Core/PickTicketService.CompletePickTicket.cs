/*
 * Completes a pick ticket by walking its lines: every line is closed out, any shortfall is
 * recorded against a short, and each line that was picked gets a history entry and its quantity
 * cut down to what was picked. Lines with nothing picked are set aside and deleted after the loop.
 * If every line is set aside, the ticket is deleted through DeleteAsync and its batch goes too
 * once empty. Otherwise the ticket is marked complete and logged. Changes are saved line by line,
 * and events go out through the publisher only after the final save.
 */
using System.Linq;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;

namespace CYNOTIA.Mgr.Services.PickTickets.Core;

public partial class PickTicketService : PickTicketServiceBase, IPickTicketService
{
    /// <summary>
    /// Returns a validation error for a blank user and not-found for an unknown id; otherwise ends
    /// in Success or the errors from DeleteAsync.
    /// </summary>
    public async Task<ErrorOr<Success>> CompletePickTicketAsync(Guid pickTicketId, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
            return Error.Validation("General.Validation", "User associated with the operation can't be blank.");

        // Loads every related row the loop reads: shorts, picks with lot, serial and user, item,
        // location with facility and zone, and the batch. The query is split because of the many
        // collection includes.
        var pickTicket = await _db.PickTickets.AsSplitQuery()
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.Short)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.OrderLine.Short)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.Lot)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.Serial)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.ItemMaster)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.Picks).ThenInclude(p => p.Lot)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.Picks).ThenInclude(p => p.Serial)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.Picks).ThenInclude(p => p.User)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.PickLocation).ThenInclude(l => l.Facility)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.PickLocation).ThenInclude(l => l.Zone)
            .Include(pt => pt.Batch)
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
            .ConfigureAwait(false);

        if (pickTicket is null) 
            return Error.NotFound("General.NotFound", "Can't find pick ticket.");
        
        // A second call on a completed ticket changes nothing and publishes no events.
        if (pickTicket.Status == PickTicketStatus.Complete) 
            return new Success();
        
        // This one timestamp is shared by every record written in the loop and by CompletedUtc.
        var now = DateTime.UtcNow;

        // Holds the ids of lines with nothing picked. Deletion waits until the loop ends so the
        // all-lines check below can run.
        var linesToDelete = new HashSet<Guid>();

        foreach (var line in pickTicket.PickTicketLines)
        {
            // A line not yet marked Picked is stamped as started and completed now by the caller,
            // even if nothing was picked on it.
            if (line.PickStatus != PickStatus.Picked)
            {
                line.PickingStartedUtc = now;
                line.PickingCompletedUtc = now;
                line.PickedBy = updatedBy;
            }

            var pickedQuantity = line.Picks.Sum(p => p.Quantity);
            // Requested minus picked, e.g. 10 requested and 7 picked gives 3. A shortfall record
            // is written only when this is above zero, so fully picked or over-picked lines get
            // none.
            var shortedQuantity = line.Quantity - pickedQuantity;
            
            // When the order line already has a short, the performed record points at that short.
            // The line takes the order line's ShortId only if it has none of its own.
            if (shortedQuantity > 0 && line.OrderLine.Short is not null)
            {
                if (!line.ShortId.HasValue)
                    line.ShortId = line.OrderLine.ShortId;
                
                var shortPerformed = new PickTicketLineShortPerformed
                {
                    ShortedQuantity = shortedQuantity,
                    ShortId = line.OrderLine.Short.Id,
                    PickTicketLineId = line.Id,
                    PickTicketNumber = pickTicket.PickTicketNumber,
                    CreatedDateTime = now
                };
                _db.PickTicketLineShortsPerformed.Add(shortPerformed);
            }
            else if (shortedQuantity > 0)
            {
                // With no short on the order line, a new one is created for it. It is saved before
                // its Id is read for the performed record and for the line.
                var lineShort = new PickTicketLineShort
                {
                    OrderLineId = line.OrderLineId,
                    CreatedDateTime = now
                };
                _db.PickTicketLineShorts.Add(lineShort);
                await _db.SaveChangesAsync().ConfigureAwait(false);
                
                var shortPerformed = new PickTicketLineShortPerformed
                {
                    ShortedQuantity = shortedQuantity,
                    ShortId = lineShort.Id,
                    PickTicketLineId = line.Id,
                    PickTicketNumber = pickTicket.PickTicketNumber,
                    CreatedDateTime = now
                };
                _db.PickTicketLineShortsPerformed.Add(shortPerformed);
                
                line.ShortId = lineShort.Id;
            }

            // Saves the stamps and shortfall records before the zero-pick check, so lines about to
            // be deleted still have them written.
            await _db.SaveChangesAsync().ConfigureAwait(false);
            
            // Lines with no picks get no history entry and keep their quantity.
            if (pickedQuantity == 0)
            {
                linesToDelete.Add(line.Id);
                continue;
            }

            // Picks without a serial or with a null number are skipped. The numbers are joined
            // with ", " in pick order when the log is built.
            var serialNumbers = line.Picks
                .Where(p => p.Serial != null)
                .Select(p => p.Serial?.SerialNumber)
                .OfType<string>();

            var lotNumbers = line.Picks
                .Where(p => p.Lot != null)
                .Select(p => p.Lot?.LotNumber)
                .OfType<string>();
            
            // Qty1 is the picked amount and Qty2 the requested amount, for example "7" and "10".
            // This is built before the line quantity is overwritten below.
            var log = new HistoryLog
            {
                Type = HistoryLogRecordType.PickComplete,
                OrderNumber = pickTicket.PickTicketNumber,
                Location1 = line.PickLocation?.Name ?? string.Empty,
                Area1 = line.PickLocation?.Facility?.Name ?? string.Empty,
                Zone1 = line.PickLocation?.Zone?.Name ?? string.Empty,
                Qty1 = pickedQuantity.ToString(),
                Qty2 = line.Quantity.ToString(),
                ItemNumber = line.ItemMaster.ItemNumber,
                ItemDescription = line.ItemMaster.ItemDescription,
                User = updatedBy,
                Batch = pickTicket.Batch?.Name ?? string.Empty,
                Serial = string.Join(", ", serialNumbers),
                Lot = string.Join(", ", lotNumbers),
                DateTime1 = now,
                RecordDateTime = now
            };
            _db.HistoryLogs.Add(log);
            
            // Cuts or raises the line to what was actually picked, for example 10 becomes 7, and
            // 10 with 12 picked becomes 12.
            line.Quantity = pickedQuantity;
            
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }
        
        // Check if all lines in the pick ticket need to be deleted - delete pick ticket and batch
        if (linesToDelete.Count > 0)
        {
            // A ticket with no lines never reaches here, because the set is empty, so it is simply
            // marked complete.
            if (pickTicket.PickTicketLines.All(ptl => linesToDelete.Contains(ptl.Id)))
            {
                // If the delete fails, its errors are returned. Records already saved in the loop
                // stay in place.
                var deletePickTicketResult = await DeleteAsync(pickTicket.Id).ConfigureAwait(false);
                if (deletePickTicketResult.IsError) 
                    return deletePickTicketResult.Errors;

                // The batch is removed only when no other pick ticket still belongs to it.
                if (pickTicket.BatchId.HasValue)
                    await _db.PickTicketBatches.Where(b => b.Id == pickTicket.BatchId && b.PickTickets.Count == 0)
                        .ExecuteDeleteAsync().ConfigureAwait(false);
                
                // A null ticket id tells listeners the ticket is gone. No completed event is
                // published on this path.
                await _publisher.Publish(new PickTicketStateChangedEvent(null, pickTicket.OrderId, pickTicket.BatchId))
                    .ConfigureAwait(false);
            
                return new Success();
            }

            // Detach shorts performed from deleted lines to prevent orphaned references
            await _db.PickTicketLineShortsPerformed
                .Where(sp => sp.PickTicketLineId.HasValue && linesToDelete.Contains(sp.PickTicketLineId.Value))
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.PickTicketLineId, (Guid?)null))
                .ConfigureAwait(false);

            // Bulk delete runs directly in the database, bypassing the change tracker.
            await _db.PickTicketLines.Where(ptl => linesToDelete.Contains(ptl.Id)).ExecuteDeleteAsync()
                .ConfigureAwait(false);
        }
        
        // Mark pick ticket as complete
        pickTicket.CompletedUtc = now;
        // Set only after the empty lines are removed, so a completed ticket keeps just the lines
        // that were picked.
        pickTicket.Status = PickTicketStatus.Complete;

        // CustomField5 is the only custom field that needs converting to text.
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.PickTicketCompleted,
            OrderNumber = pickTicket.PickTicketNumber,
            Batch = pickTicket.Batch?.Name,
            DateTime1 = pickTicket.CompletedUtc,
            RecordDateTime = DateTime.UtcNow,
            CustomField1 = pickTicket.CustomField1,
            CustomField2 = pickTicket.CustomField2,
            CustomField3 = pickTicket.CustomField3,
            CustomField4 = pickTicket.CustomField4,
            CustomField5 = pickTicket.CustomField5?.ToString(),
            User = updatedBy
        });
        
        // Persists the status, the completion time and this log in one save.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        
        // Published after the save, so handlers read the completed state. The state-changed event
        // goes first, then the completed event.
        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId))
            .ConfigureAwait(false);
        await _publisher.Publish(new PickTicketCompletedEvent(pickTicket.Id, pickTicket.BatchId)).ConfigureAwait(false);
        
        return new Success();
    }
}
