/*
 * Turns pick ticket entities into PickTicketResponse objects for one device and, when asked,
 * writes device assignment and pick-active flags back to the database. The first overload handles
 * a single ticket and keeps only lines whose pick location's zone is in the given list; it can
 * assign those lines to the device and mark them active. The second handles a batch, keeps every
 * line, and can only mark lines active. Both look up each ticket's order type to fill SourceType
 * through MapSourceType, and read navigation properties from the entities as passed in, using
 * empty strings, zeros or false where they are null. Database writes use ExecuteUpdateAsync and
 * run after the response is built; ReleaseOtherPickActiveAsync is then called with the device and
 * the affected ticket ids.
 */
using Microsoft.EntityFrameworkCore;
using Mediator;
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Devices;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Picking.Models;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{
    public async ValueTask<PickTicketResponse> MapPickTicketResponse(
        PickTicket pickTicket,
        List<int> zoneIds,
        int deviceId,
        bool assignToDevice = false,
        bool setPickActive = false)
    {
        // A missing order yields the default OrderType rather than an error, and MapSourceType
        // receives that default.
        OrderType orderType = await _db.Orders
            .AsNoTracking()
            .Where(o => o.Id == pickTicket.OrderId)
            .Select(o => o.Type)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        // CreatedDateTimeString depends on the current culture, because ToString is called with no
        // format. RowIdx and ColIdx fall back to 0 when there is no compartment, which cannot be
        // told apart from a real first row or column.
        var result = new PickTicketResponse
        {
            Id = pickTicket.Id,
            FacilityId = pickTicket.FacilityId,
            PickTicketNumber = pickTicket.PickTicketNumber,
            PickMethod = (int)(pickTicket.PickingProcess?.PickMethod ?? default),
            Sequence = pickTicket.Sequence,
            BatchId = pickTicket.BatchId,
            CartType = pickTicket.CartType?.Name ?? string.Empty,
            CompartmentId = pickTicket.CartCompartmentId,
            CompartmentName = pickTicket.CartCompartment?.CompartmentName ?? string.Empty,
            CreatedDateTimeString = pickTicket.CreatedDateTime.ToString(),
            RowIdx = pickTicket.CartCompartment?.RowIdx ?? 0,
            ColIdx = pickTicket.CartCompartment?.ColIdx ?? 0,
            Barcode = pickTicket.PickTicketNumber ?? string.Empty,
            Notes = pickTicket.Notes ?? string.Empty,
            SourceType = MapSourceType(orderType)
        };

        // The sets collect ids only for the database updates further down, and they remove
        // duplicates before the ids are used in Contains queries.
        var pickTicketIds = new HashSet<Guid>();
        var lines = new List<PickTicketLineResponse>();
        var pickTicketLineIds = new HashSet<Guid>();
        // With an empty zone list, the filter below keeps no line at all, so the lookup is skipped
        // and 0 is used.
        int unknownLocationId = zoneIds.Any()
            ? await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false)
            : 0;

        // A line with no pick location is compared through the id from GetUnknownLocationIdAsync.
        // It is kept only when zoneIds contains that id. For example, zoneIds [3, 7] keeps a line
        // in zone 7 and drops one in zone 5.
        foreach (var line in pickTicket.PickTicketLines.Where(l => zoneIds.Contains(l.PickLocation?.ZoneId ?? unknownLocationId)))
        {
            // Only the lines that pass the zone filter are collected, so the updates below never
            // reach lines in other zones.
            if (assignToDevice || setPickActive)
            {
                pickTicketIds.Add(line.PickTicketId);
                pickTicketLineIds.Add(line.Id);
            }

            // With no pick location, LocType is reported as the enum's default value.
            LocationType locationType = line.PickLocation?.LocType ?? default;

            // PickedQuantity is the sum of the recorded picks, and 0 when Picks is null. For an
            // alias Quantity, a metadata quantity of 0 is reported as 1 and 12 stays 12. A missing
            // metadata list gives 0, and no matching entry gives the element type's default.
            var lineResponse = new PickTicketLineResponse
            {
                Id = line.Id,
                PickTicketId = line.PickTicketId,
                LocationId = line.PickLocationId,
                Location = line.PickLocation?.Name ?? string.Empty,
                LocType = (int)locationType,
                ItemId = line.ItemMasterId,
                ItemNumber = line.ItemMaster?.ItemNumber ?? string.Empty,
                ItemDescription = line.ItemMaster?.ItemDescription ?? string.Empty,
                ItemImageUrl = line.ItemMaster?.ImageUrl ?? string.Empty,
                RequireLotNumber = line.ItemMaster?.RequireLotNumber ?? false,
                RequireSerialNumber = line.ItemMaster?.RequireSerialNumber ?? false,
                LineNumber = line.LineNumber,
                ExpectedQuantity = line.Quantity,
                PickedQuantity = line.Picks?.Sum(odp => odp.Quantity) ?? 0,
                PickSequence = line.PickLocation?.PickSequence ?? 0,
                PickStatus = (int)line.PickStatus,
                CartId = line.CurrentCartId,
                CartLabel = line.CurrentCart?.Label ?? string.Empty,
                Notes = line.Notes,
                ItemAliases = line.ItemMaster?.ItemAliases?
                    .Select(ia => new FlatItemAlias
                    {
                        Id = ia.Id,
                        ItemId = line.ItemMasterId,
                        Description = string.Empty,
                        Value = ia.Value,
                        Quantity = line.ItemMaster?.ItemMetadataList?
                            .Where(m => m.ItemAliasId == ia.Id)
                            .Select(iml => iml.Quantity == 0 ? 1 : iml.Quantity)
                            .FirstOrDefault() ?? 0
                    }) ?? []
            };

            lines.Add(lineResponse);
        }

        // Lines keep the order of PickTicketLines, and Lines is empty when no line passes the zone
        // filter.
        result.Lines = lines;

        // ExecuteUpdateAsync runs straight in the database and bypasses the change tracker. The
        // loaded pickTicket entities therefore keep their old values, and so does the response
        // built above.
        if (assignToDevice)
        {
            await _db.PickTicketLines
                .Where(od => pickTicketLineIds.Contains(od.Id))
                .ExecuteUpdateAsync(x => x
                    .SetProperty(od => od.DeviceId, deviceId))
                .ConfigureAwait(false);

            // Clearing ShortageResidue is applied to the ticket that owns the assigned lines.
            await _db.PickTickets
                .Where(od => pickTicketIds.Contains(od.Id))
                .ExecuteUpdateAsync(x => x
                    .SetProperty(od => od.ShortageResidue, false))
                .ConfigureAwait(false);
        }

        // This block runs after the assignment. When both flags are set, the DeviceId check
        // matches the lines just stamped. With only setPickActive, it activates only lines already
        // assigned to this device.
        if (setPickActive)
        {
            // Set PickActive for the claimed lines that are assigned to this device
            await _db.PickTicketLines
                .Where(od => pickTicketLineIds.Contains(od.Id) &&
                            od.DeviceId == deviceId &&
                            od.PickStatus != Dom.Entities.Enums.PickStatus.Picked &&  // Don't overwrite completed
                            od.PickStatus != Dom.Entities.Enums.PickStatus.PickedWithShortPicks)      // Don't overwrite shorted
                .ExecuteUpdateAsync(x => x
                    .SetProperty(od => od.PickActive, true))
                .ConfigureAwait(false);

            // When no line passed the zone filter, there is no ticket to pass on and the release
            // call is skipped.
            if (pickTicketIds.Count > 0)
                await ReleaseOtherPickActiveAsync(deviceId, pickTicketIds).ConfigureAwait(false);
        }

        return result;
    }

    /// <summary>
    /// Maps a batch of tickets without zone filtering. The assignToDevice argument is not read in
    /// this overload, so lines are never stamped with the device here.
    /// </summary>
    public async ValueTask<IEnumerable<PickTicketResponse>> MapPickTicketResponse(
        int deviceId,
        IEnumerable<PickTicket> batch,
        bool assignToDevice = false,
        bool setPickActive = false)
    {
        var result = new List<PickTicketResponse>();

        // One query fetches the types of all distinct orders, so there is no lookup per ticket. A
        // ticket whose order is not found gets the default OrderType through GetValueOrDefault.
        var orderIds = batch.Select(pt => pt.OrderId).Distinct().ToList();
        var orderTypeMap = await _db.Orders
            .AsNoTracking()
            .Where(o => orderIds.Contains(o.Id))
            .Select(o => new { o.Id, o.Type })
            .ToDictionaryAsync(o => o.Id, o => o.Type)
            .ConfigureAwait(false);

        // The responses follow the order of batch. Each one is added before its Lines are filled,
        // and it is the same object that gets completed afterwards.
        foreach (var pickTicket in batch)
        {
            var pickTicketResponse = new PickTicketResponse
            {
                Id = pickTicket.Id,
                FacilityId = pickTicket.FacilityId,
                PickTicketNumber = pickTicket.PickTicketNumber,
                PickMethod = (int)(pickTicket.PickingProcess?.PickMethod ?? default),
                Sequence = pickTicket.Sequence,
                BatchId = pickTicket.BatchId,
                CartType = pickTicket.CartType?.Name ?? string.Empty,
                CompartmentId = pickTicket.CartCompartmentId,
                CompartmentName = pickTicket.CartCompartment?.CompartmentName ?? string.Empty,
                CreatedDateTimeString = pickTicket.CreatedDateTime.ToString(),
                RowIdx = pickTicket.CartCompartment?.RowIdx ?? 0,
                ColIdx = pickTicket.CartCompartment?.ColIdx ?? 0,
                Barcode = pickTicket.PickTicketNumber ?? string.Empty,
                Notes = pickTicket.Notes ?? string.Empty,
                SourceType = MapSourceType(orderTypeMap.GetValueOrDefault(pickTicket.OrderId))
            };

            result.Add(pickTicketResponse);

            // Build lines per ticket (this method doesn't filter by zone)
            var lines = new List<PickTicketLineResponse>();
            foreach (var line in pickTicket.PickTicketLines)
            {
                // A line without a pick location is reported as Pick, the enum default, as in the
                // zone-filtered overload.
                LocationType locationType = line.PickLocation?.LocType ?? Dom.Entities.Enums.LocationType.Pick;

                // ItemMaster is dereferenced without a null check inside the alias lambda. That
                // lambda runs only when ItemMaster and ItemAliases are non-null, because the ?.
                // chain stops earlier otherwise.
                var lineResponse = new PickTicketLineResponse
                {
                    Id = line.Id,
                    PickTicketId = line.PickTicketId,
                    LocationId = line.PickLocationId,
                    Location = line.PickLocation?.Name ?? string.Empty,
                    LocType = (int)locationType,
                    ItemId = line.ItemMasterId,
                    ItemNumber = line.ItemMaster?.ItemNumber ?? string.Empty,
                    ItemDescription = line.ItemMaster?.ItemDescription ?? string.Empty,
                    ItemImageUrl = line.ItemMaster?.ImageUrl ?? string.Empty,
                    RequireLotNumber = line.ItemMaster?.RequireLotNumber ?? false,
                    RequireSerialNumber = line.ItemMaster?.RequireSerialNumber ?? false,
                    LineNumber = line.LineNumber,
                    ExpectedQuantity = line.Quantity,
                    PickedQuantity = line.Picks?.Sum(odp => odp.Quantity) ?? 0,
                    PickSequence = line.PickLocation?.PickSequence ?? 0,
                    PickStatus = (int)line.PickStatus,
                    CartId = line.CurrentCartId,
                    CartLabel = line.CurrentCart?.Label ?? string.Empty,
                    Notes = line.Notes,
                    ItemAliases = line.ItemMaster?.ItemAliases?
                        .Select(ia => new FlatItemAlias
                        {
                            Id = ia.Id,
                            ItemId = line.ItemMasterId,
                            Description = string.Empty,
                            Value = ia.Value,
                            Quantity = line.ItemMaster.ItemMetadataList?
                                .Where(m => m.ItemAliasId == ia.Id)
                                .Select(iml => iml.Quantity == 0 ? 1 : iml.Quantity)
                                .FirstOrDefault() ?? 0
                        }) ?? []
                };

                lines.Add(lineResponse);
            }

            pickTicketResponse.Lines = lines;

            // For SetPickActive, update in bulk
            if (setPickActive)
            {
                // Unlike the zone-filtered overload, lines with no device are activated as well as
                // those of this device. Picked and short-picked lines are still left unchanged.
                // This is one database update per ticket.
                var lineIds = pickTicket.PickTicketLines.Select(l => l.Id).ToHashSet();
                await _db.PickTicketLines
                    .Where(od => lineIds.Contains(od.Id) &&
                                (od.DeviceId == deviceId || od.DeviceId == null) &&
                                od.PickStatus != Dom.Entities.Enums.PickStatus.Picked &&
                                od.PickStatus != Dom.Entities.Enums.PickStatus.PickedWithShortPicks)
                    .ExecuteUpdateAsync(x => x
                        .SetProperty(od => od.PickActive, true))
                    .ConfigureAwait(false);
            }
        }

        // The release runs once, after every ticket has been activated, with the ids of all
        // tickets in the batch. It is called even when the batch is empty.
        if (setPickActive)
            await ReleaseOtherPickActiveAsync(deviceId, batch.Select(pt => pt.Id).ToHashSet()).ConfigureAwait(false);

        // The responses are returned after the database updates have finished. Their values still
        // come from the entities as they were loaded.
        return result;
    }
}
