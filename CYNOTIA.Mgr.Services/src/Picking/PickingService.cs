/*
 * Splits pick ticket lines whose picking fell short. The unpicked remainder of each line moves to
 * a residue pick ticket for the same order, and the original line is closed at the quantity
 * actually picked. Each line is saved on its own, with history rows, completion checks for its
 * pick ticket and batch, host triggers and a published event. Lines, tickets and batches left with
 * nothing picked are collected in the loop and deleted at the end, children first, then order
 * statuses are recalculated; stub-creation errors are returned only after all this is stored.
 */
using System.Data;

using Microsoft.EntityFrameworkCore;

using ErrorOr;

using Mediator;

using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.Picking.Models;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{
    /// <summary>
    /// Returns the picked and expected totals of the lines kept, plus completion flags for the
    /// ticket and batch checked last; an error list replaces this result if any residue stub could
    /// not be created.
    /// </summary>
    public async Task<ErrorOr<PickingCompleteResponse>> SplitShortedQuantitiesToNewPickTicketAsync(SplitShortedLinesToPickTicket data)
    {
        // Device assignment is checked before anything is loaded, so a failure here leaves the
        // database unchanged.
        ErrorOr<Success> assignResult = await EnsureLinesAssignedToDeviceAsync(data.LineIds, data.DeviceId).ConfigureAwait(false);
        if (assignResult.IsError)
        {
            return assignResult.Errors;
        }
        // Picks give the picked quantity, and the ticket with all its lines and the batch with all
        // its tickets feed the deletion checks after the loop. Facility and zone feed the history
        // rows. Ids that match no line are simply absent.
        var pickTicketLines = await _db.PickTicketLines
                                                .Include(ptl => ptl.Picks)
                                                .Include(ptl => ptl.PickTicket)
                                                    .ThenInclude(pt => pt.PickTicketLines)
                                                .Include(ptl => ptl.PickTicket)
                                                    .ThenInclude(pt => pt.Batch)
                                                        .ThenInclude(b => b.PickTickets)
                                                .Include(ptl => ptl.PickLocation)
                                                    .ThenInclude(l => l.Facility)
                                                .Include(ptl => ptl.PickLocation)
                                                    .ThenInclude(l => l.Zone)
                                                .Where(od => data.LineIds.Contains(od.Id))
                                                .ToArrayAsync().ConfigureAwait(false);
        var result = new PickingCompleteResponse();
        // An empty match returns an empty response before the user lookup, so an unknown user is
        // not reported in that case.
        if (pickTicketLines.Length == 0)
        {
            return result;
        }

        // The user name is passed to stub creation and written to every history row.
        var user = await _db.Users.FirstOrDefaultAsync(u => u.Id == data.UserId).ConfigureAwait(false);
        if (user == null)
        {
            return Error.NotFound("General.NotFound", "User not found.");
        }

        // The cart is optional; an unknown cart id leaves it null and every cart label blank.
        Cart? cart = null;
        if (data.CartId.HasValue)
        {
            int cartId = (int)data.CartId;
            cart = await _db.Carts.FirstOrDefaultAsync(c => c.Id == cartId).ConfigureAwait(false);
        }

        // Deletions are only gathered during the loop and run after it, once every line's work has
        // been saved.
        var errors = new List<Error>();
        var toDeletePickTicketLinesIds = new HashSet<Guid>();
        var toDeletePickTicketIds = new HashSet<Guid>();
        var toDeleteBatchesIds = new HashSet<Guid>();
        foreach (var line in pickTicketLines)
        {
            // The residue ticket is the order's ticket flagged as ShortageResidue; at most one is
            // used, whichever the query returns first.
            Guid? newPickTicketId = await _db.PickTickets
                .Where(o => o.OrderId == line.PickTicket.OrderId && o.ShortageResidue)
                .Select(o => (Guid?)o.Id)
                .FirstOrDefaultAsync().ConfigureAwait(false);
            if (!newPickTicketId.HasValue)
            {
                // If the stub cannot be created, its errors are collected and the line is left
                // untouched. The errors are returned once the other lines are done.
                var stubResult = await _pickTicketCreateService.CreateStubAsync(line.PickTicket.OrderId, user.UserName!, true).ConfigureAwait(false);
                // A failed stub leaves this line unchanged and it is never added to the deletion
                // set.
                if (stubResult.IsError)
                {
                    errors.AddRange(stubResult.Errors);
                    continue;
                }
                newPickTicketId = stubResult.Value;
            }
            Guid pickTicketId = (Guid)newPickTicketId;

            // This check follows the residue lookup, so a stub can be created for an order even
            // when its line is skipped here.
            if (line.PickStatus == PickStatus.PickedWithShortPicks)
            {
                continue; // skip lines that are already shorted
            }
            // Example: Quantity 10 with picks of 3 and 4 gives pickedQty 7; the new residue line
            // gets 3 and the original line is cut to 7.
            int pickedQty = line.Picks.Sum(odp => odp.Quantity);
            DateTime now = DateTime.UtcNow;
            _db.PickTicketLines.Add(new PickTicketLine
            {
                PickTicketId = pickTicketId,
                OrderLineId = line.OrderLineId,
                LineNumber = line.LineNumber,
                ItemMasterId = line.ItemMasterId,
                PickLocationId = line.PickLocationId,
                Quantity = line.Quantity - pickedQty
            });
            // A zero-quantity pick records the short against the original line; a device id of 0
            // is stored as null.
            _db.Picks.Add(new Pick
            {
                PickTicketLineId = line.Id,
                Quantity = 0,
                CreatedDateTime = now,
                DeviceId = data.DeviceId is 0 ? null : data.DeviceId
            });
            line.PickStatus = PickStatus.PickedWithShortPicks;
            line.PickingCompletedUtc = now;
            // With nothing picked the line is emptied and queued for deletion, and it adds nothing
            // to the response totals or status.
            if (pickedQty == 0)
            {
                toDeletePickTicketLinesIds.Add(line.Id);
                line.Quantity = 0;
            }
            else
            {
                line.Quantity = pickedQty;
                line.PickStatus = PickStatus.PickedWithShortPicks;
                line.PickingCompletedUtc = now;
                result.PickedQuantity += pickedQty;
                result.ExpectedQuantity += pickedQty;
                result.PickStatus = (int)PickStatus.PickedWithShortPicks;
            }
            // Saving per line stores the new residue line and pick before the completion check
            // below queries the database.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            if (pickedQty > 0)
            {
                // Qty2 equals pickedQty here, because line.Quantity was just set to the picked
                // amount.
                _db.HistoryLogs.Add(new HistoryLog
                {
                    Type = HistoryLogRecordType.PickComplete,
                    OrderNumber = line.PickTicket.PickTicketNumber,
                    Location1 = line.PickLocation?.Name ?? string.Empty,
                    Area1 = line.PickLocation?.Facility?.Name ?? string.Empty,
                    Zone1 = line.PickLocation?.Zone?.Name ?? string.Empty,
                    Qty1 = pickedQty.ToString(),
                    Qty2 = line.Quantity.ToString(),
                    CartLabel = cart?.Label ?? string.Empty,
                    ItemNumber = line.ItemMaster?.ItemNumber ?? string.Empty,
                    ItemDescription = line.ItemMaster?.ItemDescription ?? string.Empty,
                    User = user.UserName,
                    Device = line.Device?.Name ?? string.Empty,
                    Batch = line.PickTicket.Batch?.Name ?? string.Empty,
                    DateTime1 = now,
                    RecordDateTime = now,
                    CustomField1 = line.PickTicket.CustomField1,
                    CustomField2 = line.PickTicket.CustomField2,
                    CustomField3 = line.PickTicket.CustomField3,
                    CustomField4 = line.PickTicket.CustomField4,
                    CustomField5 = line.PickTicket.CustomField5 != null ? $"{line.PickTicket.CustomField5}" : string.Empty
                });
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }

            // The flag is overwritten on every line, so the response reflects the last line that
            // reached this check.
            result.PickTicketIsPickedComplete = await PickTicketIsPickedComplete(line.PickTicketId).ConfigureAwait(false);
            if (result.PickTicketIsPickedComplete)
            {
                // ExecuteUpdateAsync writes straight to the database and does not change the
                // loaded PickTicket entity.
                await _db.PickTickets
                    .Where(o => o.Id == line.PickTicketId)
                    .ExecuteUpdateAsync(x => x
                        .SetProperty(o => o.Status, PickTicketStatus.Complete)
                        .SetProperty(o => o.CompletedUtc, now)
                    ).ConfigureAwait(false);
                // set deactive record

                if (line.PickTicket.BatchId == null)
                {
                    // Only unbatched tickets have their lines deactivated here; batched lines are
                    // deactivated once the whole batch completes.
                    await _db.PickTicketLines.Where(od => od.PickTicketId == line.PickTicketId)
                    .ExecuteUpdateAsync(x => x
                        .SetProperty(od => od.PickActive, false)
                    ).ConfigureAwait(false);
                }

                // The host trigger runs after the status update, before the completion history row
                // is saved.
                data.PickTicketCompleteHostTrigger?.Invoke(line.PickTicketId);

                _db.HistoryLogs.Add(new HistoryLog
                {
                    Type = HistoryLogRecordType.PickTicketCompleted,
                    OrderNumber = line.PickTicket.PickTicketNumber ?? string.Empty,
                    Batch = line.PickTicket.Batch?.Name,
                    DateTime1 = line.PickTicket.CompletedUtc,
                    RecordDateTime = now,
                    Device = line.Device?.Name ?? string.Empty,
                    User = user.UserName ?? string.Empty,
                    CartLabel = cart?.Label ?? string.Empty,
                    CustomField1 = line.PickTicket.CustomField1,
                    CustomField2 = line.PickTicket.CustomField2,
                    CustomField3 = line.PickTicket.CustomField3,
                    CustomField4 = line.PickTicket.CustomField4,
                    CustomField5 = line.PickTicket.CustomField5 != null ? $"{line.PickTicket.CustomField5}" : string.Empty
                });

                await _db.SaveChangesAsync().ConfigureAwait(false);
                if (line.PickTicket.BatchId != null)
                {
                    Guid batchId = (Guid)line.PickTicket.BatchId;
                    // The batch is checked only when one of its tickets has just completed.
                    result.BatchIsPickedComplete = await BatchIsPickedComplete(batchId).ConfigureAwait(false);
                    if (result.BatchIsPickedComplete)
                    {
                        await _db.PickTicketBatches
                            .Where(b => batchId == b.Id)
                            .ExecuteUpdateAsync(x => x
                                .SetProperty(od => od.Status, PickTicketBatchStatus.Complete)
                            ).ConfigureAwait(false);
                        // The loaded batch is updated by hand, since the bulk update above does
                        // not touch tracked entities.
                        line.PickTicket.Batch?.Status = PickTicketBatchStatus.Complete;
                        // set deactive record
                        await _db.PickTicketLines.Where(ptl => ptl.PickTicket.BatchId == batchId && ptl.PickActive)
                        .ExecuteUpdateAsync(x => x
                            .SetProperty(ptl => ptl.PickActive, false)
                        ).ConfigureAwait(false);

                        // The device name is read once and shared by the batch trigger and the
                        // history row.
                        string deviceName = line.Device?.Name ?? string.Empty;
                        data.BatchCompleteHostTrigger?.Invoke(batchId, deviceName);

                        _db.HistoryLogs.Add(new HistoryLog
                        {
                            Type = HistoryLogRecordType.BatchComplete,
                            Batch = line.PickTicket.Batch?.Name,
                            DateTime1 = now,
                            RecordDateTime = now,
                            Device = deviceName,
                            User = user.UserName,
                            CartLabel = cart?.Label ?? string.Empty
                        });
                        await _db.SaveChangesAsync().ConfigureAwait(false);
                    }
                }
                // The event carries the batch id, which is null for unbatched tickets.
                await _publisher.Publish(new PickTicketCompletedEvent(line.PickTicketId, line.PickTicket.BatchId)).ConfigureAwait(false);
            }
        }

        // A ticket is deleted only if every loaded line of it was queued; example: lines A and B
        // with only A unpicked keeps the ticket.
        foreach (PickTicket pickTicket in pickTicketLines.Select(l => l.PickTicket).DistinctBy(pt => pt.Id))
        {
            // An empty line collection is skipped so that All, being true on no items, cannot mark
            // the ticket for deletion.
            if (pickTicket.PickTicketLines.Count == 0)
            {
                continue;
            }

            if (pickTicket.PickTicketLines.All(ptl => toDeletePickTicketLinesIds.Contains(ptl.Id)))
            {
                toDeletePickTicketIds.Add(pickTicket.Id);
            }
        }

        // A batch is deleted only when every one of its loaded tickets is queued for deletion.
        foreach (PickTicketBatch batch in pickTicketLines.Select(l => l.PickTicket.Batch).Where(b => b != null).DistinctBy(b => b!.Id))
        {
            // Same guard as for tickets: a batch with no loaded tickets is never deleted.
            if (batch.PickTickets.Count == 0)
            {
                continue;
            }

            if (batch.PickTickets.All(pt => toDeletePickTicketIds.Contains(pt.Id)))
            {
                toDeleteBatchesIds.Add(batch.Id);
            }
        }

        // order is IMPORTANT
        if (toDeletePickTicketLinesIds.Count != 0)
        {
            // Shorts-performed rows that point at a doomed line are kept but detached by nulling
            // the reference, then the lines are removed.
            await _db.PickTicketLineShortsPerformed.Where(sp => sp.PickTicketLineId.HasValue && toDeletePickTicketLinesIds.Contains(sp.PickTicketLineId.Value))
                .ExecuteUpdateAsync(x => x
                    .SetProperty(sp => sp.PickTicketLineId, (Guid?)null)
                ).ConfigureAwait(false);
            await _db.PickTicketLines.Where(od => toDeletePickTicketLinesIds.Contains(od.Id))
                .ExecuteDeleteAsync().ConfigureAwait(false);
        }

        if (toDeletePickTicketIds.Count != 0)
        {
            // Routing plan entries are detached from the doomed tickets the same way before the
            // tickets are deleted.
            await _db.FulfillmentRoutingPlanEntries.Where(e => e.PickTicketId.HasValue && toDeletePickTicketIds.Contains(e.PickTicketId.Value))
                .ExecuteUpdateAsync(x => x
                    .SetProperty(e => e.PickTicketId, (Guid?)null)
                ).ConfigureAwait(false);
            await _db.PickTickets.Where(o => toDeletePickTicketIds.Contains(o.Id))
                .ExecuteDeleteAsync().ConfigureAwait(false);
        }

        if (toDeleteBatchesIds.Count != 0)
        {
            // Batches go last, after the tickets they held are already gone.
            await _db.PickTicketBatches.Where(o => toDeleteBatchesIds.Contains(o.Id))
                .ExecuteDeleteAsync().ConfigureAwait(false);
        }

        // Statuses are recalculated for every order in the request, including orders whose lines
        // were skipped or failed.
        await _salesOrderService.RecalculateAllStatusesForOrdersAsync(pickTicketLines.Select(l => l.PickTicket.OrderId).Distinct()).ConfigureAwait(false);

        // Errors are returned only after every other line's changes and the deletions have already
        // been stored.
        if (errors.Count != 0)
        {
            return errors;
        }

        // With more than one line the status is forced to short-picked even if none had picks; a
        // single unpicked line leaves the default status.
        if (pickTicketLines.Length > 1)
        {
            result.PickStatus = (int)PickStatus.PickedWithShortPicks;
        }
        return result;
    }
}
