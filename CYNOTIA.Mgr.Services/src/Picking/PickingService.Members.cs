/*
 * Serves the picking device: which work it can see and take, and how picks, skips and location
 * overrides are recorded. Many public members here only forward to methods of other names, and
 * several change the order of their arguments on the way. The lines' DeviceId, PickActive and
 * CurrentCartId are the state these methods share, and a line counts as open while it is NotPicked
 * or PartiallyPicked. Members that change a line first check that the line, or its batch, is held
 * by the calling device. Bulk changes run as ExecuteUpdateAsync beside the tracked changes that
 * SaveChangesAsync writes.
 */
using System.Linq.Expressions;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Picking;

/// <summary>
/// The interface members whose bodies were shipped under other names, joined to them.
/// </summary>
public partial class PickingService : IPickingService
{
    /// <summary>
    /// The forwarders reorder their parameters; here sessionMode moves from last to first, so a
    /// change to either signature has to follow the callee's order.
    /// </summary>
    public Task<ErrorOr<PickTicketBatchResponse>> AutoAssignByCartTypeAsync(int userId, Guid facilityId, int cartId, int deviceId, PickSessionMode sessionMode) =>
        GetPickTicketsForAutoAssignAsync(sessionMode, userId, facilityId, cartId, deviceId);

    public Task<ErrorOr<PickTicketBatchResponse>> AutoAssignNextAsync(int userId, Guid facilityId, int deviceId, int? cartId, PickSessionMode sessionMode) =>
        GetNextPickTicketToPickAsync(sessionMode, userId, facilityId, cartId, deviceId);

    /// <summary>
    /// batchId and deviceId trade places on the way to AssignToUserByUserIdAsync.
    /// </summary>
    public Task<ErrorOr<PickTicketBatchResponse>> GetAssignedPickTicketsAsync(int userId, Guid facilityId, int deviceId, Guid? batchId, Guid? pickTicketId, PickSessionMode sessionMode) =>
        AssignToUserByUserIdAsync(userId, facilityId, batchId, deviceId, pickTicketId, sessionMode);

    public Task<ErrorOr<PickTicketBatchResponse>> GetAssignedPickTicketAsync(int userId, Guid facilityId, Guid pickTicketId, int deviceId, bool refresh) =>
        ResolvePickTicketForPickTicketAsync(userId, facilityId, pickTicketId, deviceId, refresh);

    public Task<ErrorOr<PickTicketBatchResponse>> GetAssignedBatchAsync(int userId, Guid facilityId, Guid batchId, int deviceId, bool refresh) =>
        GetPickBatchAsync(userId, facilityId, batchId, deviceId, refresh);

    /// <summary>
    /// sessionMode moves to third place and deviceId to last.
    /// </summary>
    public Task<ErrorOr<PickTicketBatchResponse>> AssignPickTicketByIdAsync(int userId, Guid facilityId, int deviceId, Guid? batchId, Guid? pickTicketId, int? cartId, PickSessionMode sessionMode) =>
        GetPickingOrderAsync(userId, facilityId, sessionMode, batchId, pickTicketId, cartId, deviceId);

    /// <summary>
    /// itemId goes ahead of facilityId in the callee's parameter list.
    /// </summary>
    public Task<ErrorOr<IReadOnlyList<PickTicketInventory>>> GetAvailableOverrideLocationsAsync(int userId, Guid facilityId, int itemId, int? locationId, bool isBatch) =>
        GetLocationsForPickTicketAsync(userId, itemId, facilityId, locationId, isBatch);

    /// <summary>
    /// A short pick completes through ShortPickAsync, not through CompletePickAsync below.
    /// </summary>
    public Task<ErrorOr<PickingCompleteResponse>> CompleteShortPickAsync(CompletePick data) => ShortPickAsync(data);

    /// <summary>
    /// A split pick completes through CompleteAsync, and CompleteSplitPickByQuantityAsync reaches
    /// it through this member.
    /// </summary>
    public Task<ErrorOr<PickingCompleteResponse>> CompleteSplitPickAsync(CompletePick data) => CompleteAsync(data);

    public Task<ErrorOr<GetAvailableQtyAtLocationResponse>> GetAvailableQuantityAsync(int locationId, int itemId) =>
        GetAvailableQtyAtLocation(locationId, itemId);

    public Task<ErrorOr<int>> PickExceptionOverrideLocationForPickTicketsAsync(List<PickExceptionLine> pickExceptionlines, int? locationId, bool splitPartialPicks, int userId, int deviceId) =>
        OverrideLocationsSuggested(pickExceptionlines, locationId, userId, deviceId);

    /// <summary>
    /// Lines of other pick tickets held active by this device are released, so the device holds
    /// PickActive only on the tickets it is working now.
    /// </summary>
    private async Task ReleaseOtherPickActiveAsync(int deviceId, ICollection<Guid> pickTicketIds)
    {
        // ExecuteUpdateAsync writes straight to the database, so tracked PickTicketLine objects in
        // the context keep their old PickActive. An empty pickTicketIds releases every active line
        // the device holds.
        await _db.PickTicketLines
            .Where(ptl => ptl.DeviceId == deviceId && ptl.PickActive && !pickTicketIds.Contains(ptl.PickTicketId))
            .ExecuteUpdateAsync(s => s.SetProperty(ptl => ptl.PickActive, false))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// One status for several lines: picked when all are picked, picked with shorts when all are
    /// closed and one was shorted, partly picked when any pick was made, otherwise not picked.
    /// </summary>
    private static PickStatus GetPickStatus(List<PickTicketLine> lines)
    {
        // The order of the tests matters: all Picked wins first, and an empty list also counts as
        // Picked. Lines Picked and Skipped give PickedWithShortPicks even with no short. Lines
        // NotPicked and Skipped fall through to PartiallyPicked, because Skipped is not NotPicked.
        if (lines.All(l => l.PickStatus == PickStatus.Picked))
            return PickStatus.Picked;
        if (lines.All(l => l.PickStatus is PickStatus.Picked or PickStatus.PickedWithShortPicks or PickStatus.Skipped))
            return PickStatus.PickedWithShortPicks;
        if (lines.Any(l => l.PickStatus != PickStatus.NotPicked))
            return PickStatus.PartiallyPicked;
        return PickStatus.NotPicked;
    }

    private Task<ErrorOr<IEnumerable<PickTicket>>> ResolvePickTicketForPickTicketsAsync(ResolvePickingOrder data) =>
        GetOrderForPickingAsync(data);

    /// <summary>
    /// The device response for one ticket, its lines in zoneIds: lockLines assigns those lines to
    /// the device, lockCart marks them PickActive (released on the device's other tickets).
    /// Without lot tracking no line asks for a lot number.
    /// </summary>
    private async Task<PickTicketResponse> ParsePickTicketAsync(PickTicket pickTicket, int deviceId, bool lockLines, bool lockCart, bool trackLotInventory, List<int> zoneIds)
    {
        var response = await MapPickTicketResponse(pickTicket, zoneIds, deviceId, lockLines, lockCart).ConfigureAwait(false);
        // Lot numbers are switched off on the response objects only; the stored lines are not
        // changed.
        if (!trackLotInventory)
            foreach (var line in response.Lines)
                line.RequireLotNumber = false;
        return response;
    }

    /// <summary>
    /// The device responses for a batch of tickets, every line included: lockCart marks the lines
    /// PickActive; with lockLines and a cart, the open lines go onto that cart.
    /// </summary>
    private async Task<IEnumerable<PickTicketResponse>> ParsePickTicketBatchAsync(IEnumerable<PickTicket> pickTickets, int deviceId, bool lockLines, bool lockCart, bool trackLotInventory, int? cartId = null)
    {
        // ToList fixes the mapped responses, so the RequireLotNumber changes below stay on the
        // same objects that are returned.
        var responses = (await MapPickTicketResponse(deviceId, pickTickets, lockLines, lockCart).ConfigureAwait(false)).ToList();
        if (!trackLotInventory)
            foreach (var line in responses.SelectMany(r => r.Lines))
                line.RequireLotNumber = false;
        // Only open lines move onto the cart; picked and skipped lines keep the cart they had.
        if (lockLines && cartId != null)
        {
            // The ids are collected into a list so the query can send them as an IN list. This
            // enumerates pickTickets a second time.
            var ids = pickTickets.Select(pt => pt.Id).ToList();
            await _db.PickTicketLines
                .Where(l => ids.Contains(l.PickTicketId) && (l.PickStatus == PickStatus.NotPicked || l.PickStatus == PickStatus.PartiallyPicked))
                .ExecuteUpdateAsync(u => u.SetProperty(l => l.CurrentCartId, cartId))
                .ConfigureAwait(false);
        }
        return responses;
    }

    public Task<ErrorOr<Guid>> SplitLinesOnCartChange(Guid pickTicketId, int cartId, int userId) =>
        ChangePickTicketCartAsync(pickTicketId, cartId);

    /// <summary>
    /// The line is loaded tracked so SaveChangesAsync writes the flag; no device check is made
    /// here.
    /// </summary>
    public async Task<ErrorOr<Guid>> SetOverflowAsync(Guid lineId, bool overflow)
    {
        var line = await _db.PickTicketLines.FirstOrDefaultAsync(l => l.Id == lineId).ConfigureAwait(false);
        if (line is null)
            return Error.NotFound("General.NotFound", "Pick ticket line not found.");

        line.HasOverflow = overflow;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return line.Id;
    }

    /// <summary>
    /// The device check runs before the load, so a line held by another device is refused before
    /// anything changes. The line is marked Skipped whatever status it had.
    /// </summary>
    public async Task<ErrorOr<Guid>> CompleteSkipPickAsync(Guid lineId, int deviceId)
    {
        var assigned = await EnsureLineAssignedToDeviceAsync(lineId, deviceId).ConfigureAwait(false);
        if (assigned.IsError)
            return assigned.Errors;

        var line = await _db.PickTicketLines.FirstOrDefaultAsync(l => l.Id == lineId).ConfigureAwait(false);
        if (line is null)
            return Error.NotFound("General.NotFound", "Pick ticket line not found.");

        line.PickStatus = PickStatus.Skipped;
        line.PickActive = false;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return line.Id;
    }

    /// <summary>
    /// Every id is checked against the device before any skip, then each skip saves on its own. A
    /// failure partway leaves the earlier skips saved. An empty list returns the NotFound error
    /// that last starts with.
    /// </summary>
    public async Task<ErrorOr<Guid>> CompleteSkipPicksAsync(List<Guid> lineId, int deviceId)
    {
        var assigned = await EnsureLinesAssignedToDeviceAsync(lineId, deviceId).ConfigureAwait(false);
        if (assigned.IsError)
            return assigned.Errors;

        ErrorOr<Guid> last = Error.NotFound("General.NotFound", "Pick ticket line not found.");
        foreach (var id in lineId)
        {
            last = await CompleteSkipPickAsync(id, deviceId).ConfigureAwait(false);
            if (last.IsError)
                return last.Errors;
        }

        return last;
    }

    /// <summary>
    /// The checks run in order: device hold, then line, then location. The override applies
    /// whatever the line's pick status.
    /// </summary>
    public async Task<ErrorOr<int>> SetOverrideLocationForPickTicketLineAsync(Guid lineId, int locationId, int deviceId)
    {
        var assigned = await EnsureLineAssignedToDeviceAsync(lineId, deviceId).ConfigureAwait(false);
        if (assigned.IsError)
            return assigned.Errors;

        var line = await _db.PickTicketLines.FirstOrDefaultAsync(l => l.Id == lineId).ConfigureAwait(false);
        if (line is null)
            return Error.NotFound("General.NotFound", "Pick ticket line not found.");
        if (!await _db.Locations.AnyAsync(l => l.Id == locationId).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", "Location not found.");

        line.PickLocationId = locationId;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return locationId;
    }

    /// <summary>
    /// Only NotPicked lines of the item move to the new location; PartiallyPicked lines keep
    /// theirs.
    /// </summary>
    public async Task<ErrorOr<int>> SetOverrideLocationForBatchLineAsync(Guid batchId, int itemId, int locationId, int deviceId)
    {
        var assigned = await EnsureBatchAssignedToDeviceAsync(batchId, deviceId).ConfigureAwait(false);
        if (assigned.IsError)
            return assigned.Errors;
        if (!await _db.Locations.AnyAsync(l => l.Id == locationId).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", "Location not found.");

        var lines = await _db.PickTicketLines
            .Where(l => l.PickTicket!.BatchId == batchId && l.ItemMasterId == itemId && l.PickStatus == PickStatus.NotPicked)
            .ToListAsync()
            .ConfigureAwait(false);
        // Either no line of the item in the batch or none still NotPicked gives this NotFound.
        if (lines.Count == 0)
            return Error.NotFound("General.NotFound", "No pick ticket lines found.");

        lines.ForEach(l => l.PickLocationId = locationId);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return locationId;
    }

    /// <summary>
    /// Gives the open lines of a pick ticket, a batch or both back: no device holds them and none
    /// is active.
    /// </summary>
    public async Task<ErrorOr<Success>> ReleasePickTicketsAsync(Guid? pickTicketId, Guid? batchId)
    {
        // Each filter is skipped when its id is null, so with both null no line matches and
        // Success is still returned. With both given, the two sets are joined. Closed lines keep
        // their DeviceId.
        await _db.PickTicketLines
            .Where(l => (pickTicketId != null && l.PickTicketId == pickTicketId)
                        || (batchId != null && l.PickTicket!.BatchId == batchId))
            .Where(l => l.PickStatus == PickStatus.NotPicked || l.PickStatus == PickStatus.PartiallyPicked)
            .ExecuteUpdateAsync(s => s
                .SetProperty(l => l.DeviceId, (int?)null)
                .SetProperty(l => l.PickActive, false))
            .ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Records PickQty picked from the line (by id, or the first open line of the ticket, item and
    /// location) by the user's device, into the cart when one is given: the stock at the pick
    /// location goes down by the same quantity. A quantity above what is left on the line, or a
    /// location other than the line's, is refused.
    /// </summary>
    public async Task<ErrorOr<PickingCompleteResponse>> CompletePickAsync(CompletePick data)
    {
        // A cart id of 0 is treated as no cart.
        if (data.CartId == 0)
            data.CartId = null;

        var user = await _db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == data.UserId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "User not found.");

        // Picks feed the quantity check. The other includes feed the history logs and the
        // completion steps. Only open lines can be picked.
        var linesQuery = _db.PickTicketLines
            .Include(l => l.Picks)
            .Include(l => l.PickTicket).ThenInclude(pt => pt!.Batch)
            .Include(l => l.ItemMaster)
            .Include(l => l.PickLocation)
            .Include(l => l.Device)
            .Where(l => l.PickStatus == PickStatus.NotPicked || l.PickStatus == PickStatus.PartiallyPicked);
        // Without a LineId, the line is found by ticket, item and pick location, and the lowest
        // LineNumber is taken when several match.
        linesQuery = data.LineId is { } lineId
            ? linesQuery.Where(l => l.Id == lineId)
            : linesQuery.Where(l => l.PickTicketId == data.PickTicketId && l.ItemMasterId == data.ItemId && l.PickLocationId == data.LocationId);

        var line = await linesQuery.OrderBy(l => l.LineNumber).FirstOrDefaultAsync().ConfigureAwait(false);
        if (line is null)
            return Error.NotFound("General.NotFound", "No pick ticket lines found.");

        var assigned = await EnsureLineAssignedToDeviceAsync(line.Id, data.DeviceId).ConfigureAwait(false);
        if (assigned.IsError)
            return assigned.Errors;

        // This matters on the LineId path, where the line was not found by location: a scan at
        // another location is refused here.
        if (line.PickLocationId != data.LocationId)
            return Error.Validation("General.Validation", "The scanned location is not the pick location of the line.");

        var alreadyPicked = line.Picks.Sum(p => p.Quantity);
        // With Quantity 10 and earlier picks of 3 and 4, 7 are picked; a PickQty of 4 would make
        // 11 and is refused with "between 1 and 3".
        if (data.PickQty <= 0 || alreadyPicked + data.PickQty > line.Quantity)
            return Error.Validation("General.Validation", $"Pick quantity must be between 1 and {line.Quantity - alreadyPicked}.");

        Cart? cart = null;
        if (data.CartId is { } cartId)
        {
            // The cart is read only for its label in the history logs; the line's CurrentCartId is
            // not set here.
            cart = await _db.Carts.AsNoTracking().FirstOrDefaultAsync(c => c.Id == cartId).ConfigureAwait(false);
            if (cart is null)
                return Error.NotFound("General.NotFound", "Cart not found.");
        }

        // The adjustment sets an absolute quantity, on hand less the pick: 12 on hand and a pick
        // of 5 set 7. It matches the line's lot by id. No pick change has been made yet, so a
        // failed adjustment returns with nothing of the pick recorded.
        var onHand = await stockService.GetInventoryQuantityAsync(data.LocationId, line.ItemMasterId, line.LotId).ConfigureAwait(false);
        var adjusted = await stockService.AdjustInventoryAsync(new AdjustInventory
        {
            ItemId = line.ItemMasterId,
            LocationId = data.LocationId,
            Quantity = onHand - data.PickQty,
            LotMatchById = true,
            LotId = line.LotId,
            UserId = user.Id,
            UpdatedBy = user.UserName ?? string.Empty,
        }).ConfigureAwait(false);
        if (adjusted.IsError)
            return adjusted.Errors;

        var now = DateTime.UtcNow;
        line.Picks.Add(new Pick { Quantity = data.PickQty, LotId = line.LotId, UserId = user.Id, DeviceId = data.DeviceId, PickTicketLineId = line.Id });
        line.DeviceId = data.DeviceId;
        line.PickedBy = user.UserName;
        // The start time is kept from the first pick of the line.
        line.PickingStartedUtc ??= now;
        var picked = alreadyPicked + data.PickQty;
        // For example, 7 picked before plus 3 now equals a Quantity of 10: the line is Picked,
        // inactive and stamped complete. Any smaller total keeps it PartiallyPicked and active.
        line.PickStatus = picked == line.Quantity ? PickStatus.Picked : PickStatus.PartiallyPicked;
        line.PickActive = line.PickStatus != PickStatus.Picked;
        if (line.PickStatus == PickStatus.Picked)
            line.PickingCompletedUtc = now;

        var pickTicket = line.PickTicket!;
        // Only the first pick on an Available ticket moves it to InProgress; other ticket statuses
        // are left as they are.
        if (pickTicket.Status == PickTicketStatus.Available)
        {
            pickTicket.Status = PickTicketStatus.InProgress;
            pickTicket.InProgressUtc ??= now;
        }

        // Qty1 holds this pick and Qty2 the line's full quantity, not the quantity left.
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.PickComplete,
            OrderNumber = pickTicket.PickTicketNumber,
            Location1 = line.PickLocation?.Name ?? string.Empty,
            Qty1 = data.PickQty.ToString(),
            Qty2 = line.Quantity.ToString(),
            CartLabel = cart?.Label ?? string.Empty,
            ItemNumber = line.ItemMaster?.ItemNumber ?? string.Empty,
            ItemDescription = line.ItemMaster?.ItemDescription ?? string.Empty,
            User = user.UserName ?? string.Empty,
            Device = line.Device?.Name ?? string.Empty,
            Batch = data.BatchName ?? string.Empty,
            DateTime1 = now,
            RecordDateTime = now,
        });
        // This save has to come before the completion check, because PickTicketIsPickedComplete
        // queries the database and must see this line's new status.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        var response = new PickingCompleteResponse
        {
            PickTicketId = pickTicket.Id,
            LineId = line.Id,
            PickedQuantity = picked,
            ExpectedQuantity = line.Quantity,
            PickStatus = (int)line.PickStatus,
        };

        // As SplitShortedQuantitiesToNewPickTicketAsync does: with no open line left the ticket is
        // complete, and its batch once no ticket of the batch has one; the host is told of each.
        response.PickTicketIsPickedComplete = await PickTicketIsPickedComplete(pickTicket.Id).ConfigureAwait(false);
        if (response.PickTicketIsPickedComplete)
        {
            pickTicket.Status = PickTicketStatus.Complete;
            pickTicket.CompletedUtc = now;
            // Lines of a batched ticket stay active until the whole batch completes.
            if (pickTicket.BatchId == null)
            {
                // An unbatched ticket's lines all go inactive at once. The update runs outside the
                // change tracker and before the save below.
                await _db.PickTicketLines.Where(l => l.PickTicketId == pickTicket.Id)
                    .ExecuteUpdateAsync(s => s.SetProperty(l => l.PickActive, false)).ConfigureAwait(false);
            }

            // The host trigger fires before the completion log is saved and before any event is
            // published.
            data.PickTicketCompleteHostTrigger?.Invoke(pickTicket.Id);
            _db.HistoryLogs.Add(new HistoryLog
            {
                Type = HistoryLogRecordType.PickTicketCompleted,
                OrderNumber = pickTicket.PickTicketNumber,
                Batch = pickTicket.Batch?.Name,
                DateTime1 = now,
                RecordDateTime = now,
                Device = line.Device?.Name ?? string.Empty,
                User = user.UserName ?? string.Empty,
                CartLabel = cart?.Label ?? string.Empty,
                CustomField1 = pickTicket.CustomField1,
                CustomField2 = pickTicket.CustomField2,
                CustomField3 = pickTicket.CustomField3,
                CustomField4 = pickTicket.CustomField4,
                CustomField5 = pickTicket.CustomField5?.ToString() ?? string.Empty,
            });
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // Batch was loaded through the include. The batch check queries lines, so it sees the
            // lines saved above.
            if (pickTicket.Batch is { } batch)
            {
                response.BatchIsPickedComplete = await BatchIsPickedComplete(batch.Id).ConfigureAwait(false);
                if (response.BatchIsPickedComplete)
                {
                    batch.Status = PickTicketBatchStatus.Complete;
                    // Every still-active line of the batch is released, on this ticket and on the
                    // others. The tracked batch status is written by the save that follows.
                    await _db.PickTicketLines.Where(l => l.PickTicket!.BatchId == batch.Id && l.PickActive)
                        .ExecuteUpdateAsync(s => s.SetProperty(l => l.PickActive, false)).ConfigureAwait(false);

                    var deviceName = line.Device?.Name ?? string.Empty;
                    data.BatchCompleteHostTrigger?.Invoke(batch.Id, deviceName);
                    _db.HistoryLogs.Add(new HistoryLog
                    {
                        Type = HistoryLogRecordType.BatchComplete,
                        Batch = batch.Name,
                        DateTime1 = now,
                        RecordDateTime = now,
                        Device = deviceName,
                        User = user.UserName,
                        CartLabel = cart?.Label ?? string.Empty,
                    });
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        // The events go out after every save. The state-change event is sent on every pick, the
        // completed event only when the ticket completed. The order's statuses are then
        // recalculated from the saved lines.
        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId)).ConfigureAwait(false);
        if (response.PickTicketIsPickedComplete)
            await _publisher.Publish(new PickTicketCompletedEvent(pickTicket.Id, pickTicket.BatchId)).ConfigureAwait(false);
        await _salesOrderService.RecalculateAllStatusesForOrdersAsync([pickTicket.OrderId]).ConfigureAwait(false);

        return response;
    }

    /// <summary>True when no line of the pick ticket is still open for picking.</summary>
    private async Task<bool> PickTicketIsPickedComplete(Guid pickTicketId) =>
        !await _db.PickTicketLines
            .AnyAsync(l => l.PickTicketId == pickTicketId && (l.PickStatus == PickStatus.NotPicked || l.PickStatus == PickStatus.PartiallyPicked))
            .ConfigureAwait(false);

    /// <summary>True when no line of any pick ticket in the batch is still open for picking.</summary>
    private async Task<bool> BatchIsPickedComplete(Guid batchId) =>
        !await _db.PickTicketLines
            .AnyAsync(l => l.PickTicket!.BatchId == batchId && (l.PickStatus == PickStatus.NotPicked || l.PickStatus == PickStatus.PartiallyPicked))
            .ConfigureAwait(false);

    /// <summary>
    /// Quantity sums what the lines ask for, not what was picked. A navigation that was not loaded
    /// falls back to an empty name or PickMethod.None.
    /// </summary>
    private static PickTicketListItem BuildStandaloneScanUnit(PickTicket pickTicket) => new()
    {
        PickTicketId = pickTicket.Id,
        FacilityId = pickTicket.FacilityId,
        PickTicketNumber = pickTicket.PickTicketNumber,
        OrderId = pickTicket.OrderId,
        OrderNumber = pickTicket.Order?.OrderNumber ?? string.Empty,
        PickTicketCount = 1,
        LineCount = pickTicket.PickTicketLines.Count,
        Quantity = pickTicket.PickTicketLines.Sum(l => l.Quantity),
        PickingProcessId = pickTicket.PickingProcessId,
        PickingProcess = pickTicket.PickingProcess?.Name ?? string.Empty,
        PickMethod = (int)(pickTicket.PickingProcess?.PickMethod ?? PickMethod.None),
        CartType = pickTicket.CartType?.Name ?? string.Empty,
        Sequence = pickTicket.Sequence,
        PickTicketNumbers = [pickTicket.PickTicketNumber],
    };

    /// <summary>
    /// The first ticket stands for the whole batch's process, pick method and cart type. Counts
    /// cover only tickets that passed the caller's filters: of three batched tickets, one held by a
    /// device leaves a PickTicketCount of 2. The batch's Sequence is used when the batch was
    /// loaded, else the ticket's.
    /// </summary>
    private static PickTicketListItem BuildBatchedScanUnit(IGrouping<Guid, PickTicket> batch)
    {
        var first = batch.First();
        return new()
        {
            FacilityId = first.FacilityId,
            PickTicketCount = batch.Count(),
            BatchId = batch.Key,
            BatchName = first.Batch?.Name ?? string.Empty,
            LineCount = batch.Sum(pt => pt.PickTicketLines.Count),
            Quantity = batch.Sum(pt => pt.PickTicketLines.Sum(l => l.Quantity)),
            PickingProcessId = first.PickingProcessId,
            PickingProcess = first.PickingProcess?.Name ?? string.Empty,
            PickMethod = (int)(first.PickingProcess?.PickMethod ?? PickMethod.None),
            CartType = first.CartType?.Name ?? string.Empty,
            Sequence = first.Batch?.Sequence ?? first.Sequence,
            PickTicketNumbers = batch.Select(pt => pt.PickTicketNumber).ToList(),
        };
    }

    /// <summary>Tickets whose order's process is open to the user group; no group or no process passes.</summary>
    private static Expression<Func<PickTicket, bool>> OrderProcessAccessPredicate(int? userGroupId) =>
        pt => userGroupId == null
              || pt.Order.OrderProcessId == null
              || pt.Order.OrderProcess.UserGroups.Any(ug => ug.UserGroupId == userGroupId);

    /// <summary>Work order (assembly) tickets are offered only when the assembly app is enabled.</summary>
    private static Expression<Func<PickTicket, bool>> AssemblyAppInclusionPredicate(bool enableAssemblyApp) =>
        pt => enableAssemblyApp || pt.Order.Type != OrderType.WorkOrder;

    /// <summary>Single takes unbatched tickets, Batch batched ones; Both and None take all.</summary>
    private static Expression<Func<PickTicket, bool>> SessionModePredicate(PickSessionMode sessionMode) => sessionMode switch
    {
        PickSessionMode.Single => pt => pt.BatchId == null,
        PickSessionMode.Batch => pt => pt.BatchId != null,
        _ => pt => true,
    };

    /// <summary>Every line of the ticket has a pick location.</summary>
    private static Expression<Func<PickTicket, bool>> AllLinesAllocatedPredicate() =>
        pt => pt.PickTicketLines.All(l => l.PickLocationId != null);

    /// <summary>Unbatched tickets pass; batched ones when every line of every ticket in the batch has a pick location.</summary>
    private static Expression<Func<PickTicket, bool>> BatchFullyAllocatedPredicate() =>
        pt => pt.BatchId == null || pt.Batch!.PickTickets.All(b => b.PickTicketLines.All(l => l.PickLocationId != null));

    /// <summary>
    /// Tickets with a line in one of the zones. A line without a location, or at the unknown
    /// location, passes too: the unknown location's zone is not known here.
    /// </summary>
    private static Expression<Func<PickTicket, bool>> ZoneAccessPredicate(List<int> zoneIds, int unknownLocationId) =>
        pt => pt.PickTicketLines.Any(l =>
            l.PickLocation == null
            || l.PickLocationId == unknownLocationId
            || (l.PickLocation.ZoneId != null && zoneIds.Contains(l.PickLocation.ZoneId.Value)));

    public Task<ErrorOr<PickingCart>> GetPickingCartAsync(string data, Guid? pickTicketId) =>
        AssignCart(data, 0, pickTicketId);

    /// <summary>
    /// The lot scanned at pick: an unknown lot number starts to be tracked (NewlyTrackedLot).
    /// </summary>
    public async Task<ErrorOr<PickingAssignmentLotResolution>> ResolveAssignmentLotAsync(int userId, string lotNumber)
    {
        // A null from NormalizeScan becomes empty and is refused as blank.
        lotNumber = lotNumber.NormalizeScan() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(lotNumber))
            return Error.Validation("General.Validation", "Lot number can't be blank.");

        var user = await _db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "User not found.");

        var newlyTracked = false;
        // The lookup is an exact match on the normalized number, and it is tracked so a new lot
        // can be added and saved.
        var lot = await _db.Lots.FirstOrDefaultAsync(l => l.LotNumber == lotNumber).ConfigureAwait(false);
        if (lot is null)
        {
            var now = DateTime.UtcNow;
            lot = new Lot { LotNumber = lotNumber, UpdatedBy = user.UserName ?? string.Empty, UpdatedDateTime = now, CreatedDateTime = now };
            _db.Lots.Add(lot);
            // The new lot is saved at once, so its Id is set before it goes into the response.
            await _db.SaveChangesAsync().ConfigureAwait(false);
            newlyTracked = true;
        }

        // Both dates use the round-trip "o" format; a lot with no expiration gives an empty
        // string.
        return new PickingAssignmentLotResolution
        {
            NewlyTrackedLot = newlyTracked,
            LotNumberIsValid = true,
            Lot = new PickingAssignmentLot
            {
                Id = lot.Id,
                LotNumber = lot.LotNumber,
                LotExpirationDateTime = lot.ExpirationDate?.ToString("o") ?? string.Empty,
                LotCreatedDateTime = lot.CreatedDateTime.ToString("o"),
            },
        };
    }

    /// <summary>
    /// Picking carts by label; with a batch, only the carts that may run every picking process of
    /// the batch.
    /// </summary>
    public async Task<ErrorOr<List<PickingCart>>> GetAllAvailableCartsAsync(int userId, Guid? batchId = null)
    {
        // Only carts with a picking-purpose type are listed, and their types are included for the
        // response.
        var carts = _db.Carts.AsNoTracking()
            .Include(c => c.CartTypes)
            .Where(c => c.CartTypes.Any(t => t.Purpose == CartTypePurpose.Picking));

        if (batchId is { } id)
        {
            // Tickets of the batch with no picking process add no condition.
            var processIds = await _db.PickTickets.AsNoTracking()
                .Where(pt => pt.BatchId == id && pt.PickingProcessId != null)
                .Select(pt => pt.PickingProcessId!.Value)
                .Distinct()
                .ToListAsync()
                .ConfigureAwait(false);
            // Each process adds its own Where, so a cart stays only if it passes for every process
            // of the batch; with processes A and B, failing either one drops the cart.
            foreach (var processId in processIds)
                carts = carts.Where(CartAllowsPickingProcessPredicate(processId));
        }

        var list = await carts.OrderBy(c => c.Label).ToListAsync().ConfigureAwait(false);
        // The types are filtered again so that only the picking-purpose names are returned.
        return list.Select(c => new PickingCart
        {
            Id = c.Id,
            Label = c.Label,
            CartTypes = c.CartTypes.Where(t => t.Purpose == CartTypePurpose.Picking).Select(t => t.Name).ToList(),
        }).ToList();
    }

    /// <summary>
    /// Picks qty of the line at its pick location and moves what is left to locationId.
    /// </summary>
    public async Task<ErrorOr<PickingCompleteResponse>> CompleteSplitPickByQuantityAsync(Guid lineId, int locationId, int qty, int userId, int deviceId)
    {
        // The line is read untracked only to fill the request. A line with no pick location sends
        // LocationId 0.
        var line = await _db.PickTicketLines.AsNoTracking().FirstOrDefaultAsync(l => l.Id == lineId).ConfigureAwait(false);
        if (line is null)
            return Error.NotFound("General.NotFound", "Pick ticket line not found.");

        return await CompleteSplitPickAsync(new CompletePick
        {
            PickTicketId = line.PickTicketId,
            LineId = line.Id,
            ItemId = line.ItemMasterId,
            LocationId = line.PickLocationId ?? 0,
            SplitPickLocationId = locationId,
            PickQty = qty,
            UserId = userId,
            DeviceId = deviceId,
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// What the device holds in the facility: one row per batch and one per unbatched ticket with
    /// a line assigned to the device.
    /// </summary>
    public async Task<ErrorOr<IReadOnlyList<PickTicketOrBatchDisplayInfo>>> GetAllAssignedAsync(int userId, Guid facilityId, int deviceId, PickSessionMode sessionMode)
    {
        // The user is loaded only so that an unknown user returns NotFound.
        var user = await _db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "User not found.");

        // A ticket counts once any of its lines carries this device, open or closed.
        var tickets = await _db.PickTickets.AsNoTracking()
            .Include(pt => pt.Batch)
            .Include(pt => pt.Order)
            .Include(pt => pt.PickingProcess)
            .Where(pt => pt.FacilityId == facilityId && pt.PickTicketLines.Any(l => l.DeviceId == deviceId))
            .Where(SessionModePredicate(sessionMode))
            .ToListAsync()
            .ConfigureAwait(false);

        // Unbatched tickets give one row each and batched tickets one row per BatchId. LINQ's
        // OrderBy is stable, so on equal Sequence the unbatched rows stay ahead. A batch without a
        // loaded Batch sorts at 0.
        var rows = tickets.Where(pt => pt.BatchId == null)
            .Select(pt => new PickTicketOrBatchDisplayInfo
            {
                PickTicketId = pt.Id,
                FacilityId = pt.FacilityId,
                PickTicketNumber = pt.PickTicketNumber,
                PickMethod = (int)(pt.PickingProcess?.PickMethod ?? PickMethod.None),
                Sequence = pt.Sequence,
                CreatedDateTimeString = pt.CreatedDateTime.ToString("o"),
                SourceType = MapSourceType(pt.Order.Type),
            })
            .Concat(tickets.Where(pt => pt.BatchId != null).GroupBy(pt => pt.BatchId!.Value)
                .Select(batch => new PickTicketOrBatchDisplayInfo
                {
                    BatchId = batch.Key,
                    FacilityId = batch.First().FacilityId,
                    BatchName = batch.First().Batch?.Name ?? string.Empty,
                    PickMethod = ResolveBatchPickMethod(batch),
                    Sequence = batch.First().Batch?.Sequence ?? 0,
                    CreatedDateTimeString = batch.First().Batch?.CreatedDateTime.ToString("o") ?? string.Empty,
                    SourceType = ResolveBatchSourceType(batch.Select(pt => pt.Order.Type)),
                }))
            .OrderBy(r => r.Sequence)
            .ToList();
        // RowId is only the 1-based position after sorting, not a stored key.
        for (var i = 0; i < rows.Count; i++)
            rows[i].RowId = i + 1;
        return rows;
    }

    /// <summary>
    /// Work the user may take in the facility: fully allocated tickets and batches that no device
    /// holds, open to the user's group, in the session mode, and allowed on the cart when one is
    /// given.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<PickTicketListItem>>> GetAvailablePickTicketsAsync(int userId, Guid facilityId, int? cartId, PickSessionMode sessionMode)
    {
        // UserGroup is included for its assembly setting; a missing group or setting leaves work
        // orders out.
        var user = await _db.Users.AsNoTracking().Include(u => u.UserGroup).FirstOrDefaultAsync(u => u.Id == userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "User not found.");

        // Split queries keep the several collection includes from multiplying rows. A ticket needs
        // at least one line, and no line may be held by a device.
        var query = _db.PickTickets.AsNoTracking()
            .Include(pt => pt.Order)
            .Include(pt => pt.PickingProcess)
            .Include(pt => pt.Batch)
            .Include(pt => pt.CartType)
            .Include(pt => pt.PickTicketLines)
            .AsSplitQuery()
            .Where(pt => pt.FacilityId == facilityId
                         && pt.Status == PickTicketStatus.Available
                         && pt.PickTicketLines.Any()
                         && pt.PickTicketLines.All(l => l.DeviceId == null))
            .Where(SessionModePredicate(sessionMode))
            .Where(AllLinesAllocatedPredicate())
            .Where(BatchFullyAllocatedPredicate())
            .Where(OrderProcessAccessPredicate(user.UserGroupId))
            .Where(AssemblyAppInclusionPredicate(user.UserGroup?.AssemblySettings?.EnableAssemblyApp ?? false));
        // The cart's process ids are resolved first and then turned into the filter.
        if (cartId != null)
            query = query.Where(PickTicketAllowedOnCartPredicate(await ResolveCartPickingProcessIdsAsync(cartId).ConfigureAwait(false)));

        var tickets = await query.ToListAsync().ConfigureAwait(false);
        // Batched tickets are grouped only after filtering, so a batch shows only its tickets that
        // passed.
        var rows = tickets.Where(pt => pt.BatchId == null).Select(BuildStandaloneScanUnit)
            .Concat(tickets.Where(pt => pt.BatchId != null).GroupBy(pt => pt.BatchId!.Value).Select(BuildBatchedScanUnit))
            .OrderBy(r => r.Sequence)
            .ToList();
        // Id is the 1-based position in the sorted list.
        for (var i = 0; i < rows.Count; i++)
            rows[i].Id = i + 1;
        return rows;
    }

    /// <summary>
    /// A scanned pick ticket number, order number or batch name assigns that work; several
    /// matches are handed back to choose from; no match, a pick method not allowed or work on
    /// hold is a failed result.
    /// </summary>
    public async Task<ErrorOr<ScanAssignResult>> AssignPickTicketByScanAsync(int userId, Guid facilityId, int deviceId, string scan, IReadOnlyList<PickMethod> allowedPickMethods, int? cartId)
    {
        // Within the facility, the scan is matched against pick ticket number, order number and
        // batch name, so one order number can match several tickets.
        var value = scan.NormalizeScan() ?? string.Empty;
        var matchedIds = await _db.PickTickets.AsNoTracking()
            .Where(pt => pt.FacilityId == facilityId
                         && (pt.PickTicketNumber == value || pt.Order.OrderNumber == value || (pt.Batch != null && pt.Batch.Name == value)))
            .Select(pt => pt.Id)
            .ToListAsync()
            .ConfigureAwait(false);
        var units = await BuildPickCartIdentityAsync(matchedIds, facilityId, deviceId).ConfigureAwait(false);

        // What is counted are units, not raw matches: no unit fails as NotFound, and more than one
        // goes back as Ambiguous for the device to choose.
        if (units.Count == 0)
            return ScanAssignResult.Failed(ScanAssignFailureReason.NotFound, $"Nothing to pick matches '{value}'.");
        if (units.Count > 1)
            return ScanAssignResult.Ambiguous(units);

        var unit = units[0];
        // The unit's int PickMethod is cast back to the enum before comparing it with the allowed
        // methods.
        if (!allowedPickMethods.Contains((PickMethod)unit.PickMethod))
            return ScanAssignResult.Failed(ScanAssignFailureReason.WrongPickMethod, "This work is picked with another pick method.");

        // For a batch, any of its tickets or the batch itself on hold blocks assignment; for a
        // single ticket, the ticket or its batch.
        var onHold = await _db.PickTickets.AsNoTracking()
            .AnyAsync(pt => (unit.BatchId != null ? pt.BatchId == unit.BatchId : pt.Id == unit.PickTicketId)
                            && (pt.Status == PickTicketStatus.OnHold || (pt.Batch != null && pt.Batch.Status == PickTicketBatchStatus.OnHold)))
            .ConfigureAwait(false);
        if (onHold)
            return ScanAssignResult.Failed(ScanAssignFailureReason.OnHold, "This work is on hold.");

        // The session mode follows the kind of unit, and any assignment error is passed on
        // unchanged.
        var assigned = await AssignPickTicketByIdAsync(userId, facilityId, deviceId, unit.BatchId, unit.PickTicketId, cartId,
            unit.BatchId != null ? PickSessionMode.Batch : PickSessionMode.Single).ConfigureAwait(false);
        if (assigned.IsError)
            return assigned.Errors;
        return ScanAssignResult.Assigned(assigned.Value);
    }
}
