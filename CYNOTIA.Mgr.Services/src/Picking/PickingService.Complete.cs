/*
 * Completes a pick for one pick ticket line, or for every open line of a ticket, item and
 * location, and moves any unpicked quantity to `SplitPickLocationId`. When a positive quantity is
 * reported and the target has no picks yet, `CompletePickAsync` runs first. The method then loads
 * the user and the matching open lines, and assigns the first line to the calling device. Each
 * line is either moved whole, if nothing is picked, or closed at its picked quantity, with a new
 * `NotPicked` line for the rest and a history log record. After saving, it publishes
 * `PickTicketStateChangedEvent` and returns the summed quantities and status.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.Picking.Models;

namespace CYNOTIA.Mgr.Services.Picking;

/// <inheritdoc />
public partial class PickingService : IPickingService
{
    /// <inheritdoc />
    public async Task<ErrorOr<PickingCompleteResponse>> CompleteAsync(CompletePick data)
    {
        // A `CartId` of 0 means no cart, so no cart is loaded and history records get an empty
        // cart label.
        if (data.CartId == 0)
            data.CartId = null;

        // Check whether the line already has picks
        if (data.PickQty > 0)
        {
            // Decides whether `CompletePickAsync` must record the reported quantity first; any
            // existing pick means it has already been recorded.
            bool hasPicks;

            // Check line by line id
            if (data.LineId is { } splitLineId)
            {
                hasPicks = await _db.Picks.AnyAsync(p => p.PickTicketLineId == splitLineId);
            }
            // Check line by item id/location id
            else
            {
                // Without a line id, a pick on any line with this ticket, item and location
                // counts, including lines already closed.
                hasPicks = await _db.Picks.AnyAsync(p => p.PickTicketLine.PickTicketId == data.PickTicketId && p.PickTicketLine.ItemMasterId == data.ItemId && p.PickTicketLine.PickLocationId == data.LocationId);
            }

            // Complete the pick first if nothing has been picked on the line yet
            if (!hasPicks)
            {
                // An error here ends the call before any line is matched, moved or split.
                var completeRes = await CompletePickAsync(data);
                if (completeRes.IsError)
                    return completeRes.Errors;
            }
        }

        // The pick process is tracked per line id and local device can pick a different quantity than it is initially assigned
        // Which may result in the same pick having different local device id and server side device id assignments
        // We need to check and override the server-collected device link to the current device if the pick happens on the new device
        var user = await _db.Users
            .AsNoTracking()
            .Include(u => u.UserGroup)
            .ThenInclude(ug => ug.PickingSettings)
            .FirstOrDefaultAsync(u => u.Id == data.UserId);

        // The user is only needed for `UserName` in the history log, but a missing user stops the
        // whole operation.
        if (user is null)
            return Error.NotFound("General.NotFound", "User not found.");

        // Lines already `Picked` or `PickedWithShortPicks` are excluded, so lines this method
        // closes are never split twice.
        var linesQuery = _db.PickTicketLines
            .Include(ptl => ptl.ItemMaster)
            .Include(ptl => ptl.OrderLine)
            .Include(ptl => ptl.Picks)
            .Include(ptl => ptl.Device)
            .Include(ptl => ptl.PickLocation)
                .ThenInclude(l => l.Facility)
            .Include(ptl => ptl.PickLocation)
                .ThenInclude(l => l.Zone)
            .Include(ptl => ptl.PickTicket)
                .ThenInclude(pt => pt.Batch)
            .Include(ptl => ptl.PickTicket)
                .ThenInclude(pt => pt.CartType)
            .Where(l => l.PickStatus != PickStatus.Picked && l.PickStatus != PickStatus.PickedWithShortPicks);

        // Try to match the line by id
        if (data.LineId is null)
        {
            linesQuery = linesQuery.Where(ptl => ptl.PickTicketId == data.PickTicketId
                            && ptl.ItemMasterId == data.ItemId
                            && ptl.PickLocationId == data.LocationId);
        }
        else
        {
            linesQuery = linesQuery.Where(ptl => data.LineId != null
                                && ptl.Id == data.LineId);
        }

        var lines = await linesQuery.ToArrayAsync();

        // Reached when the lines were already closed or the ticket, item and location match
        // nothing open.
        if (lines.Length == 0)
            return Error.NotFound("General.NotFound", "No pick ticket lines found.");

        // Update current line assignment
        var firstLine = lines.First();
        // Only the first matched line is reassigned to the current device, even when several lines
        // match.
        var assignRes = await EnsureLineAssignedToDeviceAsync(firstLine.Id, data.DeviceId);
        if (assignRes.IsError)
            return assignRes.Errors;

        // All matched lines share one pick ticket, because they are selected either by a single id
        // or by `PickTicketId`, so the first line's ticket, order and batch describe them all.
        var pickTicketId = firstLine.PickTicketId;
        var orderId = firstLine.PickTicket.OrderId;
        var batchId = firstLine.PickTicket.BatchId;

        var resp = new PickingCompleteResponse();
        var currentDateTime = DateTime.UtcNow;
        Cart? cart = null;
        if (data.CartId is { } cartId)
        {
            cart = await _db.Carts
                .AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == cartId);
        }

        foreach (var line in lines)
        {
            // Example: `Quantity` 10 with picks of 3 and 1 gives `pickedQty` 4 and `remainingQty`
            // 6.
            var pickedQty = line.Picks.Sum(p => p.Quantity);
            var remainingQty = line.Quantity - pickedQty;

            // Move the whole line to the new location if nothing has been picked yet
            if (pickedQty == 0)
            {
                // The whole line keeps its status and quantity and only changes location.
                line.PickLocationId = data.SplitPickLocationId;
                await _db.SaveChangesAsync();

                resp.ExpectedQuantity += line.Quantity;

                // The response names a line only when exactly one line matched; otherwise the id
                // is left unset.
                if (lines.Length == 1)
                {
                    resp.LineId = line.Id;
                    resp.PickStatus = (int)line.PickStatus;
                }
            }
            else
            {
                PickTicketLine? newLine = null;
                // A remainder of 0 or less (exact or over-pick) closes the line without creating a
                // new one.
                if (remainingQty > 0)
                {
                    // Create new line for the remaining quantity
                    newLine = new PickTicketLine
                    {
                        DeviceId = data.DeviceId,
                        LineNumber = line.LineNumber,
                        Quantity = remainingQty,
                        PickTicketId = line.PickTicketId,
                        OrderLineId = line.OrderLineId,
                        PickStatus = PickStatus.NotPicked,
                        ItemMasterId = line.ItemMasterId,
                        PickLocationId = data.SplitPickLocationId,
                        PickActive = true
                    };

                    _db.PickTicketLines.Add(newLine);
                }

                // Update picked line            
                line.Quantity = pickedQty;
                line.PickStatus = PickStatus.Picked;
                line.PickingCompletedUtc = currentDateTime;
                line.PickActive = false;

                // Saves the split and the closed line before the history record is queued.
                await _db.SaveChangesAsync();

                _db.HistoryLogs.Add(new HistoryLog()
                {
                    Type = HistoryLogRecordType.PickComplete,
                    OrderNumber = line.PickTicket.PickTicketNumber ?? string.Empty,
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
                    Batch = data.BatchName ?? string.Empty,
                    DateTime1 = currentDateTime,
                    RecordDateTime = currentDateTime,
                    CustomField1 = line.PickTicket.CustomField1,
                    CustomField2 = line.PickTicket.CustomField2,
                    CustomField3 = line.PickTicket.CustomField3,
                    CustomField4 = line.PickTicket.CustomField4,
                    CustomField5 = line.PickTicket.CustomField5?.ToString() ?? string.Empty
                });

                resp.PickedQuantity += pickedQty;
                resp.ExpectedQuantity += line.Quantity;

                if (lines.Length == 1)
                {
                    // Returns the new remainder line so the device can continue picking it, or
                    // `Guid.Empty` when nothing remains.
                    resp.LineId = newLine?.Id ?? Guid.Empty;
                    resp.PickStatus = (int)line.PickStatus;
                }
            }
        }

        // Persists the queued history logs.
        await _db.SaveChangesAsync();

        // Publish state changed event to all consumers
        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicketId, orderId, batchId));

        if (lines.Length > 1)
        {
            // With several lines, the status is derived by `GetPickStatus` over all of them, since
            // the loop only sets it for a single line.
            resp.PickStatus = (int)GetPickStatus(lines.ToList());
        }

        // The ticket id is echoed from the request rather than taken from the matched lines.
        resp.PickTicketId = data.PickTicketId;
        return resp;
    }
}
