/*
 * Turns a batch of pick tickets into response objects for a device and can also assign those
 * tickets' lines to that device and mark them as actively being picked. Order types are read once
 * for the whole batch, then each ticket and its lines are mapped from the loaded entities. When a
 * flag is set, bulk updates run straight against the database after each ticket. The updates use
 * line and ticket ids that build up across the loop. When pick-active is requested, the collected
 * ticket ids go to ReleaseOtherPickActiveAsync at the end.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{
    // ─── GetPickTicketLinesForDeviceAsync ────────────────────────────────────

    public async Task<IEnumerable<PickTicketResponse>> GetPickTicketLinesForDeviceAsync(
        int deviceId,
        IEnumerable<PickTicket> batch,
        bool assignToDevice,
        bool setPickActive)
    {
        List<PickTicketResponse> data = [];
        // These sets are filled only when a flag is set, and they are never cleared between
        // tickets, so they hold the ids of every ticket processed so far in this call.
        var pickTicketIds     = new HashSet<Guid>();
        var pickTicketLineIds = new HashSet<Guid>();

        // 1. Collect all unique OrderIds referenced by the batch
        var orderIds = Enumerable.ToList(Enumerable.Distinct(Enumerable.Select(batch, static pt => pt.OrderId)));

        // 2. Query Order.Type from the DB
        Dictionary<Guid, OrderType> orderTypeLookup = await _db.Orders
            .AsNoTracking()
            .Where(o => orderIds.Contains(o.Id))
            .Select(o => new
            {
                o.Id,
                o.Type
            })
            .ToDictionaryAsync(static o => o.Id, static o => o.Type)
            .ConfigureAwait(false);

        // Tickets are processed in batch order, and the database updates for each ticket run
        // before the next ticket is mapped.
        foreach (PickTicket pickTicket in batch)
        {
            // If the ticket's order is not in the lookup, GetValueOrDefault passes
            // default(OrderType) to MapSourceType. A missing picking process gives PickMethod 0,
            // and a missing compartment gives row and column 0.
            var pickTicketResponse = new PickTicketResponse
            {
                Id                   = pickTicket.Id,
                FacilityId           = pickTicket.FacilityId,
                PickTicketNumber     = pickTicket.PickTicketNumber,
                PickMethod           = (int)(pickTicket.PickingProcess?.PickMethod ?? 0),
                Sequence             = pickTicket.Sequence,
                BatchId              = pickTicket.BatchId,
                CartType             = pickTicket.CartType?.Name ?? string.Empty,
                CompartmentId        = pickTicket.CartCompartmentId,
                CompartmentName      = pickTicket.CartCompartment?.CompartmentName ?? string.Empty,
                CreatedDateTimeString = pickTicket.CreatedDateTime.ToString(),
                RowIdx               = pickTicket.CartCompartment?.RowIdx  ?? 0,
                ColIdx               = pickTicket.CartCompartment?.ColIdx  ?? 0,
                Barcode              = pickTicket.PickTicketNumber,
                Notes                = pickTicket.Notes ?? string.Empty,
                SourceType           = MapSourceType(orderTypeLookup.GetValueOrDefault(pickTicket.OrderId))
            };

            List<PickTicketLineResponse> pickLines = [];
            foreach (PickTicketLine line in pickTicket.PickTicketLines)
            {
                // Ids are collected only when an update will use them, so a plain read leaves both
                // sets empty.
                if (assignToDevice || setPickActive)
                {
                    pickTicketIds.Add(line.PickTicketId);
                    pickTicketLineIds.Add(line.Id);
                }

                // A line without a pick location is reported as a Bin location.
                LocationType locType = line.PickLocation?.LocType ?? LocationType.Bin;
                // PickedQuantity is the sum of the line's picks, so picks of 2 and 3 give 5 and no
                // picks give 0. For each alias, the quantity comes from the first metadata entry
                // with that alias id, and a stored 0 becomes 1. An alias with no metadata entry
                // gets the default, zero.
                var pickTicketLineResponse = new PickTicketLineResponse
                {
                    Id                 = line.Id,
                    PickTicketId       = line.PickTicketId,
                    LocationId         = line.PickLocationId,
                    Location           = line.PickLocation?.Name ?? string.Empty,
                    LocType            = (int)locType,
                    ItemId             = line.ItemMasterId,
                    ItemNumber         = line.ItemMaster?.ItemNumber            ?? string.Empty,
                    ItemDescription    = line.ItemMaster?.ItemDescription       ?? string.Empty,
                    ItemImageUrl       = line.ItemMaster?.ImageUrl              ?? string.Empty,
                    RequireLotNumber   = line.ItemMaster?.RequireLotNumber      ?? false,
                    RequireSerialNumber = line.ItemMaster?.RequireSerialNumber  ?? false,
                    LineNumber         = line.LineNumber,
                    ExpectedQuantity   = line.Quantity,
                    PickedQuantity     = line.Picks.Sum(static odp => odp.Quantity),
                    PickSequence       = line.PickLocation?.PickSequence ?? 0,
                    PickStatus         = (int)line.PickStatus,
                    CartId             = line.CurrentCartId,
                    CartLabel          = line.CurrentCart?.Label              ?? string.Empty,
                    Notes              = line.Notes,
                    ItemAliases        = line.ItemMaster?.ItemAliases?.Select(ia => new FlatItemAlias
                    {
                        Id          = ia.Id,
                        ItemId      = line.ItemMasterId,
                        Description = string.Empty,
                        Value       = ia.Value,
                        Quantity    = line.ItemMaster?.ItemMetadataList?
                                          .Where(m => m.ItemAliasId == ia.Id)
                                          .Select(static iml => iml.Quantity == 0 ? 1 : iml.Quantity)
                                          .FirstOrDefault() ?? 0
                    })
                    ?? []
                };

                pickLines.Add(pickTicketLineResponse);
            }

            // The ticket response is added to the result whether or not it has any lines.
            pickTicketResponse.Lines = pickLines;
            data.Add(pickTicketResponse);

            // Because the id sets are cumulative, this update also covers the lines of every
            // earlier ticket in the batch, and it refreshes their AssignedAt each time. Lines
            // already Picked or Skipped keep that status, and every other line becomes Processing.
            if (assignToDevice)
            {
                await _db.PickTicketLines
                    .Where(ptl => pickTicketLineIds.Contains(ptl.Id))
                    .ExecuteUpdateAsync(x => x
                        .SetProperty(ptl => ptl.DeviceId,   _ => deviceId)
                        .SetProperty(ptl => ptl.AssignedAt, _ => DateTime.Now)
                        .SetProperty(ptl => ptl.PickStatus, ptl =>
                            ptl.PickStatus == PickStatus.Picked || ptl.PickStatus == PickStatus.Skipped
                                ? ptl.PickStatus
                                : PickStatus.Processing))
                    .ConfigureAwait(false);

                // Clears ShortageResidue on every collected ticket, which includes earlier tickets
                // as well as the current one.
                await _db.PickTickets
                    .Where(pt => pickTicketIds.Contains(pt.Id))
                    .ExecuteUpdateAsync(static x => x
                        .SetProperty(pt => pt.ShortageResidue, _ => false))
                    .ConfigureAwait(false);

                // Only the batch of the current ticket is set to InProgress, and this can repeat
                // for tickets that share the same BatchId.
                await _db.PickTicketBatches
                    .Where(b => b.Id == pickTicket.BatchId)
                    .ExecuteUpdateAsync(static x => x
                        .SetProperty(b => b.Status, _ => PickTicketBatchStatus.InProgress))
                    .ConfigureAwait(false);
            }

            if (setPickActive)
            {
                // This runs after the assignment above, so lines assigned in this pass already
                // carry deviceId and pass the DeviceId filter. Without assignToDevice, only lines
                // that were already assigned to this device are marked active.
                await _db.PickTicketLines
                    .Where(ptl =>
                        pickTicketLineIds.Contains(ptl.Id) &&
                        ptl.DeviceId == deviceId           &&
                        ptl.PickStatus != PickStatus.Picked &&
                        ptl.PickStatus != PickStatus.Skipped)
                    .ExecuteUpdateAsync(static x => x
                        .SetProperty(ptl => ptl.PickActive, ptl => true))
                    .ConfigureAwait(false);
            }
        }

        // Tickets with no lines add no ids, so a batch of lineless tickets skips this call.
        if (setPickActive && pickTicketIds.Count > 0)
            await ReleaseOtherPickActiveAsync(deviceId, pickTicketIds).ConfigureAwait(false);

        // The result contains one response for each ticket in the batch, in the batch's order.
        return data;
    }
}
