/*
 * Implements three operations on legacy orders through the shared _db context: importing an order
 * whose links are given by name, resetting an order's picks, and taking an order off its batch.
 * ImportAsync and ResetPicksAsync run all their checks first and return an ErrorOr error before
 * changing anything. Each operation adds a HistoryLog row, which is saved together with its
 * changes. RemoveFromBatchAsync saves the detachment, then calls ResetPicksAsync, which saves on
 * its own, and last checks whether the batch it left is now complete.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.NewerModels;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// The members of ILegacyOrderService that no shipped piece holds: the name-based import, the pick
/// reset and the removal from a batch.
/// </summary>
public partial class LegacyOrderService
{
    /// <summary>
    /// Creates one legacy order with its lines. Links (client, area, zone, cart type, batch, item,
    /// pick location, device) are given by name and must exist; the order number must be new.
    /// </summary>
    public async Task<ErrorOr<Success>> ImportAsync(LegacyImportOrder data)
    {
        // Blank and whitespace-only numbers are refused. Every error return in this method comes
        // before the order is added to the context, so a failed import leaves the database
        // untouched.
        if (string.IsNullOrWhiteSpace(data.OrderNumber))
        {
            return Error.Validation("General.Validation", "Order number can't be blank.");
        }

        // A null list and an empty list are both refused, so an imported order always has at least
        // one line.
        if (data.OrderLines == null || data.OrderLines.Count == 0)
        {
            return Error.Validation("General.Validation", "Order can't be created without lines.");
        }

        // Exact-match duplicate check, run as its own query before the order is built.
        if (await _db.OrderHeaders.AnyAsync(o => o.OrderNumber == data.OrderNumber).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"Order {data.OrderNumber} already exists.");
        }

        // Scalar fields are copied across as given. PickZoneName is kept here as text and is also
        // resolved to ZoneId below.
        var order = new OrderHeader
        {
            OrderNumber = data.OrderNumber,
            OrderStatus = data.OrderStatus,
            OrderPickMethod = data.OrderPickMethod,
            Sequence = data.Sequence,
            CustomerName = data.CustomerName,
            CustomerNumber = data.CustomerNumber,
            Notes = data.Notes,
            VendorName = data.VendorName,
            UseLIFO = data.UseLIFO,
            ExternalId = data.ExternalId,
            CustomField1 = data.CustomField1,
            CustomField2 = data.CustomField2,
            CustomField3 = data.CustomField3,
            CustomField4 = data.CustomField4,
            CustomField5 = data.CustomField5,
            ShipByDateTime = data.ShipDateTime,
            PickZoneName = data.PickZoneName,
        };
        // A create time replaces the new OrderHeader's starting value only when one is supplied.
        if (data.CreateDateTime != null)
        {
            order.CreateDateTime = data.CreateDateTime;
        }

        // Every name lookup follows this pattern. It is skipped for a blank name; otherwise it
        // takes the first id with exactly that name. The id is selected as int? so that a missing
        // row comes back as null, not 0.
        if (!string.IsNullOrWhiteSpace(data.Client))
        {
            order.ClientId = await _db.Clients.Where(c => c.ClientName == data.Client).Select(c => (int?)c.Id).FirstOrDefaultAsync().ConfigureAwait(false);
            if (order.ClientId == null) return Error.NotFound("General.NotFound", $"Could not find client {data.Client}.");
        }

        if (!string.IsNullOrWhiteSpace(data.PickAreaName))
        {
            order.AreaId = await _db.Areas.Where(a => a.Name == data.PickAreaName).Select(a => (int?)a.Id).FirstOrDefaultAsync().ConfigureAwait(false);
            if (order.AreaId == null) return Error.NotFound("General.NotFound", $"Could not find area {data.PickAreaName}.");
        }

        if (!string.IsNullOrWhiteSpace(data.PickZoneName))
        {
            order.ZoneId = await _db.Zones.Where(z => z.Name == data.PickZoneName).Select(z => (int?)z.Id).FirstOrDefaultAsync().ConfigureAwait(false);
            if (order.ZoneId == null) return Error.NotFound("General.NotFound", $"Could not find zone {data.PickZoneName}.");
        }

        if (!string.IsNullOrWhiteSpace(data.CartTypeName))
        {
            order.CartTypeId = await _db.CartTypes.Where(c => c.Name == data.CartTypeName).Select(c => (int?)c.Id).FirstOrDefaultAsync().ConfigureAwait(false);
            if (order.CartTypeId == null) return Error.NotFound("General.NotFound", $"Could not find cart type {data.CartTypeName}.");
        }

        if (!string.IsNullOrWhiteSpace(data.BatchName))
        {
            order.BatchId = await _db.Batches.Where(b => b.Name == data.BatchName).Select(b => (int?)b.Id).FirstOrDefaultAsync().ConfigureAwait(false);
            if (order.BatchId == null) return Error.NotFound("General.NotFound", $"Could not find batch {data.BatchName}.");
        }

        // Counter for lines without their own number: each such line gets one more than the
        // highest number seen so far. Example: lines numbered null, 5, null become 1, 5, 6.
        var lineNumber = 0;
        foreach (LegacyImportOrderLine line in data.OrderLines)
        {
            // Zero and negative quantities are refused, and the first bad line stops the whole
            // import.
            if (line.Quantity < 1)
            {
                return Error.Validation("General.Validation", "Order line quantity must be greater than zero.");
            }

            // One query per line; the item number must match an ItemMaster exactly.
            int? itemId = await _db.ItemMasters.Where(i => i.ItemNumber == line.ItemNumber).Select(i => (int?)i.Id).FirstOrDefaultAsync().ConfigureAwait(false);
            if (itemId == null)
            {
                return Error.NotFound("General.NotFound", $"Could not find item {line.ItemNumber}.");
            }

            var detail = new OrderDetail
            {
                LineNumber = line.LineNumber ?? ++lineNumber,
                Quantity = line.Quantity,
                Notes = line.LineNotes,
                LineValue = line.LineValue ?? 0,
                ItemMasterId = itemId.Value,
                Sequence = line.PickSequence,
                HostId = line.HostId,
                PresentationPriority = line.PresentationPriority,
                Color = line.PresentationColor,
            };
            // Keeps the counter at or above any explicit number, so later unnumbered lines
            // continue after it.
            lineNumber = Math.Max(lineNumber, detail.LineNumber);

            // Pick location and device are optional per line, but a name that is given must
            // resolve.
            if (!string.IsNullOrWhiteSpace(line.PickLocation))
            {
                detail.PickLocationId = await _db.Locations.Where(l => l.Name == line.PickLocation).Select(l => (int?)l.Id).FirstOrDefaultAsync().ConfigureAwait(false);
                if (detail.PickLocationId == null) return Error.NotFound("General.NotFound", $"Could not find location {line.PickLocation}.");
            }

            if (!string.IsNullOrWhiteSpace(line.Device))
            {
                detail.DeviceId = await _db.Devices.Where(d => d.Name == line.Device).Select(d => (int?)d.Id).FirstOrDefaultAsync().ConfigureAwait(false);
                if (detail.DeviceId == null) return Error.NotFound("General.NotFound", $"Could not find device {line.Device}.");
            }

            order.OrderDetails.Add(detail);
        }

        // The order, its attached lines and the history row are written by the one
        // SaveChangesAsync call below. The history row has an empty user, because the import takes
        // none.
        _db.OrderHeaders.Add(order);
        _db.HistoryLogs.Add(new HistoryLog
        {
            OrderNumber = order.OrderNumber,
            DateTime1 = DateTime.UtcNow,
            RecordDateTime = DateTime.UtcNow,
            Type = HistoryLogRecordType.OrderCreated,
            User = string.Empty,
            Attributes = order.ExternalId
        });
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Removes the picks of every line of the order and sets the lines back to available; refused
    /// while a pick is active. Unlocks the order and hands its id to orderLockAction.
    /// </summary>
    public async Task<ErrorOr<int>> ResetPicksAsync(int id, int userId, Action<IEnumerable<int>> orderLockAction)
    {
        // The user is needed only for the name on the history row, but an unknown id still stops
        // the reset.
        User? user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user == null)
        {
            return Error.NotFound("General.NotFound", "Could not find user.");
        }

        // Batch is loaded for the history row's batch name, and each line's picks are loaded so
        // they can be deleted.
        OrderHeader? order = await _db.OrderHeaders
            .Include(oh => oh.Batch)
            .Include(oh => oh.OrderDetails)
            .ThenInclude(od => od.OrderDetailPicks)
            .FirstOrDefaultAsync(oh => oh.Id == id).ConfigureAwait(false);

        if (order == null)
        {
            return Error.NotFound("General.NotFound", "Order not found.");
        }

        // Any line with PickActive set blocks the reset, with nothing changed.
        if (order.OrderDetails.Any(o => o.PickActive))
        {
            return Error.Conflict("General.Conflict", "Order has active picks.");
        }

        // Each line loses its picks and returns to Available. Its pick status is set to the enum
        // default, and its picker and pick times are cleared.
        foreach (OrderDetail detail in order.OrderDetails)
        {
            _db.OrderDetailPicks.RemoveRange(detail.OrderDetailPicks);
            detail.Status = OrderDetailStatus.Available;
            detail.PickStatus = default;
            detail.PickedBy = null;
            detail.PickingStartedDateTime = null;
            detail.PickingCompletedDateTime = null;
        }

        order.OrderStatus = LegacyOrderStatus.Available;
        order.InProcessDateTime = null;
        order.CompletedDateTime = null;
        order.OrderLock = false;
        // The callback gets a one-element list holding the order id. It runs before the save
        // below.
        orderLockAction([order.Id]);

        _db.HistoryLogs.Add(new HistoryLog
        {
            OrderNumber = order.OrderNumber,
            DateTime1 = DateTime.UtcNow,
            RecordDateTime = DateTime.UtcNow,
            Type = HistoryLogRecordType.ResetPicks,
            User = user.UserName,
            Batch = order.Batch?.Name,
            Attributes = order.ExternalId
        });
        // Deleted picks, reset lines, header and history row are saved together.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return order.Id;
    }

    /// <summary>
    /// Takes the order off its batch (and its cart compartment and cart type) and resets its picks.
    /// When every order left on the batch is complete, the batch is completed and handed to
    /// completeBatchAction.
    /// </summary>
    public async Task<ErrorOr<int>> RemoveFromBatchAsync(int id, int userId, Action<IEnumerable<int>> orderLockAction, Action<BatchComplete> completeBatchAction)
    {
        User? user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user == null)
        {
            return Error.NotFound("General.NotFound", "Could not find user.");
        }

        // Batch is included only for its name on the history row.
        OrderHeader? order = await _db.OrderHeaders
            .Include(oh => oh.OrderDetails)
            .Include(oh => oh.Batch)
            .FirstOrDefaultAsync(oh => oh.Id == id).ConfigureAwait(false);

        if (order == null)
        {
            return Error.NotFound("General.NotFound", "Order not found.");
        }

        if (order.BatchId == null)
        {
            return Error.Conflict("General.Conflict", "Order is not on a batch.");
        }

        // Checked before the order is detached, so an order with active picks keeps its batch.
        if (order.OrderDetails.Any(o => o.PickActive))
        {
            return Error.Conflict("General.Conflict", "Order has active picks.");
        }

        // The batch id and name are captured before the link is cleared. They are needed for the
        // history row and for reloading the batch.
        int batchId = order.BatchId.Value;
        string batchName = order.Batch!.Name;
        order.BatchId = null;
        order.CartCompartmentId = null;
        order.CartTypeId = null;
        order.ChaosVerify = false;
        // Saved before the reset. If ResetPicksAsync then returns an error, the order stays off
        // its batch. In this context the reset's query gets the same tracked order instance, and
        // it adds its own ResetPicks history row.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        var reset = await ResetPicksAsync(id, userId, orderLockAction).ConfigureAwait(false);
        if (reset.IsError)
        {
            return reset.Errors;
        }

        _db.HistoryLogs.Add(new HistoryLog
        {
            OrderNumber = order.OrderNumber,
            DateTime1 = DateTime.UtcNow,
            RecordDateTime = DateTime.UtcNow,
            Type = HistoryLogRecordType.RemoveFromBatch,
            User = user.UserName,
            Batch = batchName,
            Attributes = order.ExternalId
        });

        // Reloaded with its orders. This order is not among them, because its null BatchId was
        // saved above.
        Batch batch = await _db.Batches
            .Include(b => b.Zone)
            .Include(b => b.OrderHeaders)
            .FirstAsync(b => b.Id == batchId).ConfigureAwait(false);

        // The batch is closed only when it still has orders and all of them are Complete. Example:
        // removing one of three orders, the other two Complete, closes it. Removing the batch's
        // only order leaves it empty and open.
        if (batch.OrderHeaders.Count > 0 && batch.OrderHeaders.All(o => o.OrderStatus == LegacyOrderStatus.Complete))
        {
            batch.Status = BatchStatus.Closed;
            // The callback gets the current UTC time as the completed time and an empty zone name
            // when the batch has no zone. It runs before the save.
            completeBatchAction(new BatchComplete
            {
                BatchNumber = batch.Name,
                BatchType = batch.BatchType,
                CreateDateTime = batch.CreateDateTime,
                CompletedDateTime = DateTime.UtcNow,
                Notes = batch.Notes,
                Zone = batch.Zone?.Name ?? string.Empty,
            });
        }

        // Writes the RemoveFromBatch history row and, if set, the Closed status.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return order.Id;
    }
}
