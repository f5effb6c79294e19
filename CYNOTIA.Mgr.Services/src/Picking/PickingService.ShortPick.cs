/*
 * Closes out pick ticket lines whose remaining quantity cannot be picked, treating them as short
 * picks. It first records any pick the caller reports, then loads the matching open lines with
 * their related data and checks the device assignment, the user and, when required, the cart. Each
 * line is marked Picked at the quantity actually picked, and the shortfall is logged against a
 * per-order-line short record and in the history log. Lines with no picks are then bulk-deleted,
 * followed by tickets and batches left with nothing in them. The call ends by publishing a
 * state-change event and returning the picked and expected totals.
 */
using System.Data;
using Dapper;
using ErrorOr;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.Picking.Models;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{
    /// <summary>
    /// Returns an error without shorting anything when the user, the lines, the device assignment
    /// or a required cart check fails; otherwise returns totals summed over every line it shorted.
    /// </summary>
    public async Task<ErrorOr<PickingCompleteResponse>> ShortPickAsync(CompletePick data)
    {
        // A cart id of zero counts as no cart, so a user locked to carts is rejected by the cart
        // check further down.
        if (data.CartId == 0)
        {
            data.CartId = null;
        }

        // When the caller reports a picked quantity but no pick rows exist yet for the target,
        // CompletePickAsync runs first and any error it returns ends this call.
        if (data.PickQty > 0)
        {
            bool hasPicks;

            // The target is either one line by LineId or every line matching ticket, item and
            // location; the line query below uses the same two cases.
            if (data.LineId.HasValue)
            {
                var shortLineId = data.LineId.Value;
                hasPicks = await _db.Picks
                    .AnyAsync(p => p.PickTicketLineId == shortLineId)
                    .ConfigureAwait(false);
            }
            else
            {
                hasPicks = await _db.Picks
                    .AnyAsync(p => p.PickTicketLine!.PickTicketId == data.PickTicketId && p.PickTicketLine.ItemMasterId == data.ItemId && p.PickTicketLine.PickLocationId == data.LocationId)
                    .ConfigureAwait(false);
            }

            if (!hasPicks)
            {
                var pickResult = await CompletePickAsync(data).ConfigureAwait(false);

                if (pickResult.IsError)
                {
                    return pickResult.Errors;
                }
            }
        }

        var user = await _db.Users
            .AsNoTracking()
            .Include(u => u.UserGroup)
            .ThenInclude(ug => ug!.PickingSettings)
            .FirstOrDefaultAsync(u => u.Id == data.UserId)
            .ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound("General.NotFound", "User not found.");
        }

        // Only lines still open (not Skipped or Picked) are loaded. The includes bring in the
        // picks for summing, the order line's short record, and each ticket's full line list and
        // batch ticket list, which the deletion checks after the loop need.
        var linesQuery = _db.PickTicketLines
            .Include(ptl => ptl.ItemMaster)
            .Include(ptl => ptl.OrderLine)
            .ThenInclude(o => o!.Short)
            .Include(ptl => ptl.Picks)
            .Include(ptl => ptl.Device)
            .Include(ptl => ptl.PickLocation)
            .ThenInclude(l => l!.Facility)
            .Include(ptl => ptl.PickLocation)
            .ThenInclude(l => l!.Zone)
            .Include(ptl => ptl.PickTicket)
            .ThenInclude(pt => pt!.PickTicketLines)
            .Include(ptl => ptl.PickTicket)
            .ThenInclude(pt => pt!.Batch)
            .ThenInclude(b => b!.PickTickets)
            .Include(ptl => ptl.PickTicket)
            .ThenInclude(pt => pt!.CartType)
            .Where(l => l.PickStatus != PickStatus.Skipped && l.PickStatus != PickStatus.Picked);

        if (!data.LineId.HasValue)
        {
            linesQuery = linesQuery
                .Where(ptl => ptl.PickTicketId == data.PickTicketId && ptl.ItemMasterId == data.ItemId && ptl.PickLocationId == data.LocationId);
        }
        else
        {
            linesQuery = linesQuery
                .Where(ptl => data.LineId != null && ptl.Id == data.LineId);
        }

        var lines = await linesQuery
            .ToArrayAsync()
            .ConfigureAwait(false);

        // An empty result also covers a line that was already picked or skipped, since the status
        // filter removes it.
        if (lines.Length == 0)
        {
            return Error.NotFound("General.NotFound", "No pick ticket lines found.");
        }

        // Only the first loaded line's device assignment is checked, even when several lines
        // match.
        var lineAssignmentResult = await EnsureLineAssignedToDeviceAsync(lines.First().Id, data.DeviceId).ConfigureAwait(false);

        if (lineAssignmentResult.IsError)
        {
            return lineAssignmentResult.Errors;
        }

        // The ticket and order ids are read before any deletion, because the event published at
        // the end still has to name them.
        var orderId = lines.First().PickTicketId;
        var customerId = lines.First().PickTicket!.OrderId;
        PickTicketBatch? batch = null;

        // The batch is matched by name ignoring case; it is used only to fill the batch id of the
        // published event.
        if (!string.IsNullOrWhiteSpace(data.BatchName))
        {
            batch = await _db.PickTicketBatches
                .Where(b => b.Name!.ToUpper() == data.BatchName.ToUpper())
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
        }

        Cart? cart = null;

        // A cart is required and must exist only when the user's group has LockToCart set;
        // otherwise cart stays null and history rows get an empty cart label.
        if (user.UserGroup != null && user.UserGroup.PickingSettings.LockToCart)
        {
            if (!data.CartId.HasValue)
            {
                return Error.NotFound("General.NotFound", "Cart is required.");
            }

            cart = await _db.Carts
                .AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == data.CartId)
                .ConfigureAwait(false);

            if (cart == null)
            {
                return Error.NotFound("General.NotFound", "Cart not found.");
            }
        }

        await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);

        // Deletions are collected here and run as bulk statements after the loop, so the per-line
        // saves inside the loop never remove rows that are still being read.
        var toDeletePickTicketLinesIds = new HashSet<Guid>();
        var toDeletePickTicketIds = new HashSet<Guid>();
        var toDeleteBatchesIds = new HashSet<Guid>();

        var result = new PickingCompleteResponse();
        var date = DateTime.UtcNow;

        foreach (var ptLine in lines)
        {
            // Example: a line for 10 with picks of 3 and 1 gives alreadyPicked 4 and
            // qtyOfItemShorted 6.
            var alreadyPicked = ptLine.Picks.Sum(p => p.Quantity);
            var qtyOfItemShorted = ptLine.Quantity - alreadyPicked;
            PickTicketLineShort? newShort = null;

            // Each order line has at most one short record, and every shorted pick ticket line of
            // that order line is attached to it.
            if (ptLine.OrderLine.Short != null)
            {
                newShort = ptLine.OrderLine.Short;
                newShort.PickTicketLines!.Add(ptLine);
            }
            else
            {
                newShort = new()
                {
                    OrderLineId = ptLine.OrderLineId,
                    PickTicketLines = new List<PickTicketLine>(1) { ptLine },
                };

                // A new short record is saved at once so that its Id can be read and stored on the
                // order line.
                _db.PickTicketLineShorts.Add(newShort);
                await _db.SaveChangesAsync().ConfigureAwait(false);

                ptLine.OrderLine.ShortId = newShort.Id;
            }

            await _db.SaveChangesAsync().ConfigureAwait(false);

            if (newShort != null)
            {
                // Each line gets its own shorts-performed row that holds the quantity shorted for
                // this call.
                _db.PickTicketLineShortsPerformed.Add(new()
                {
                    ShortedQuantity = qtyOfItemShorted,
                    ShortId = newShort.Id,
                    PickTicketLineId = ptLine.Id,
                    UserId = user?.Id,
                    PickTicketNumber = ptLine.PickTicket.PickTicketNumber,
                    Location = ptLine.PickLocation?.Name,
                });
            }

            // A line with no picks at all is queued for deletion; a partly picked line stays,
            // reduced to what was picked.
            if (ptLine.Picks.Count == 0)
            {
                toDeletePickTicketLinesIds.Add(ptLine.Id);
            }

            // Lowering Quantity to the picked amount makes the line read as fully picked: in the
            // example, Quantity goes from 10 to 4.
            ptLine.PickingCompletedUtc = date;
            ptLine.Quantity = alreadyPicked;
            ptLine.PickStatus = PickStatus.Picked;

            await _db.SaveChangesAsync().ConfigureAwait(false);
            
            // A PickComplete history row is written for every line, including lines that will be
            // deleted later.
            _db.HistoryLogs.Add(new()
            {
                Type = HistoryLogRecordType.PickComplete,
                OrderNumber = ptLine.PickTicket.PickTicketNumber,
                Location1 = ptLine.PickLocation?.Name ?? string.Empty,
                Area1 = ptLine.PickLocation?.Facility?.Name ?? string.Empty,
                Zone1 = ptLine.PickLocation?.Zone?.Name ?? string.Empty,
                Qty1 = alreadyPicked.ToString(),
                Qty2 = ptLine.Quantity.ToString(),
                CartLabel = cart?.Label ?? string.Empty,
                ItemNumber = ptLine.ItemMaster?.ItemNumber ?? string.Empty,
                ItemDescription = ptLine.ItemMaster?.ItemDescription ?? string.Empty,
                User = user.UserName ?? string.Empty,
                Device = ptLine.Device?.Name ?? string.Empty,
                DateTime1 = date,
                RecordDateTime = date,
                Batch = data.BatchName ?? string.Empty,
                CustomField1 = ptLine.PickTicket.CustomField1,
                CustomField2 = ptLine.PickTicket.CustomField2,
                CustomField3 = ptLine.PickTicket.CustomField3,
                CustomField4 = ptLine.PickTicket.CustomField4,
                CustomField5 = ptLine.PickTicket.CustomField5?.ToString() ?? string.Empty,
            });

            // The ShortPickPerformed row is added only when something was actually missing; a line
            // already picked in full (6 becomes 0) gets only the PickComplete row.
            if (qtyOfItemShorted > 0)
            {
                _db.HistoryLogs.Add(new()
                {
                    Type = HistoryLogRecordType.ShortPickPerformed,
                    OrderNumber = ptLine.PickTicket.PickTicketNumber,
                    Location1 = ptLine.PickLocation?.Name ?? string.Empty,
                    Area1 = ptLine.PickLocation?.Facility?.Name ?? string.Empty,
                    Zone1 = ptLine.PickLocation?.Zone?.Name ?? string.Empty,
                    Qty1 = qtyOfItemShorted.ToString(),
                    Qty2 = ptLine.Quantity.ToString(),
                    CartLabel = cart?.Label ?? string.Empty,
                    ItemNumber = ptLine.ItemMaster?.ItemNumber ?? string.Empty,
                    ItemDescription = ptLine.ItemMaster?.ItemDescription ?? string.Empty,
                    User = user.UserName ?? string.Empty,
                    Device = ptLine.Device?.Name ?? string.Empty,
                    DateTime1 = date,
                    RecordDateTime = date,
                    Batch = data.BatchName ?? string.Empty,
                    CustomField1 = ptLine.PickTicket.CustomField1,
                    CustomField2 = ptLine.PickTicket.CustomField2,
                    CustomField3 = ptLine.PickTicket.CustomField3,
                    CustomField4 = ptLine.PickTicket.CustomField4,
                    CustomField5 = ptLine.PickTicket.CustomField5?.ToString() ?? string.Empty,
                });
            }

            await _db.SaveChangesAsync().ConfigureAwait(false);

            // With one line its own status is returned; with several, a combined status is worked
            // out after the deletions.
            if (lines.Length == 1)
            {
                result.PickStatus = (int)ptLine.PickStatus;
            }

            // Quantity already equals alreadyPicked at this point, so in the example both totals
            // grow by 4.
            result.PickedQuantity += alreadyPicked;
            result.ExpectedQuantity += ptLine.Quantity;
        }

        // A ticket is deleted only when every line loaded with it is queued for deletion. The
        // Count check is needed because All returns true on an empty list. Example: a ticket with
        // lines A and B where only A had no picks is kept.
        foreach (var pt in lines
            .Select(l => l.PickTicket)
            .DistinctBy(pt => pt.Id))
        {
            if (pt.PickTicketLines.Count != 0 && pt.PickTicketLines.All(ptl => toDeletePickTicketLinesIds.Contains(ptl.Id)))
            {
                toDeletePickTicketIds.Add(pt.Id);
            }
        }

        // Batches are checked the same way one level up, against the tickets just queued for
        // deletion.
        foreach (var batchTmp in lines
            .Select(l => l.PickTicket.Batch)
            .Where(b => b != null)
            .DistinctBy(b => b!.Id))
        {
            if (batchTmp!.PickTickets.Count != 0 && batchTmp.PickTickets.All(pt => toDeletePickTicketIds.Contains(pt.Id)))
            {
                toDeleteBatchesIds.Add(batchTmp.Id);
            }
        }

        if (toDeletePickTicketLinesIds.Count != 0)
        {
            // Shorts-performed rows that point at doomed lines lose the line reference first, so
            // the audit rows stay while the lines are removed.
            var pickTicketLinesSubQuery = _db.PickTicketLineShortsPerformed
                .Where(sp => sp.PickTicketLineId.HasValue && toDeletePickTicketLinesIds.Contains(sp.PickTicketLineId.Value));

            await pickTicketLinesSubQuery.ExecuteUpdateAsync(sp => sp.SetProperty(x => x.PickTicketLineId, (Guid?)null))
                .ConfigureAwait(false);

            await _db.PickTicketLines
                .Where(od => toDeletePickTicketLinesIds.Contains(od.Id))
                .ExecuteDeleteAsync()
                .ConfigureAwait(false);
        }

        if (toDeletePickTicketIds.Count != 0)
        {
            // Routing plan entries are detached from doomed tickets the same way before the
            // tickets are deleted.
            var effective_route_sub_query = _db.FulfillmentRoutingPlanEntries
                .Where(e => e.PickTicketId.HasValue && toDeletePickTicketIds.Contains(e.PickTicketId.Value));

            await effective_route_sub_query
                .ExecuteUpdateAsync(e => e.SetProperty(x => x.PickTicketId, (Guid?)null))
                .ConfigureAwait(false);

            await _db.PickTickets
                .Where(o => toDeletePickTicketIds.Contains(o.Id))
                .ExecuteDeleteAsync()
                .ConfigureAwait(false);
        }

        // Batches go last, after the tickets that belonged to them have been removed.
        if (toDeleteBatchesIds.Count != 0)
        {
            await _db.PickTicketBatches
                .Where(o => toDeleteBatchesIds.Contains(o.Id))
                .ExecuteDeleteAsync()
                .ConfigureAwait(false);
        }

        // Ids of a removed ticket or batch are sent as null. With no batch the Guid.Empty lookup
        // fails and the batch id is null in any case.
        await _publisher.Publish(new PickTicketStateChangedEvent(
            toDeletePickTicketIds.Contains(orderId) ? null : orderId,
            customerId,
            toDeleteBatchesIds.Contains(batch?.Id ?? Guid.Empty) ? null : batch?.Id))
            .ConfigureAwait(false);

        if (lines.Length > 1)
        {
            // The combined status is computed over all the shorted lines, including any whose rows
            // were just deleted.
            result.PickStatus = (int)GetPickStatus(lines.ToList());
        }

        return result;
    }
}
