/*
 * Validates a request to add one pick ticket line and, if every check passes, inserts the line,
 * recalculates the order line's committed quantity, saves and publishes a state-change event.
 * Checks run in a fixed order and the first failure is returned as an ErrorOr error, so nothing is
 * saved. The duplicate, quantity and reference lookups come before the pick ticket and order line
 * are loaded. Capacity comes from the order line capacity service, which nets the requested
 * quantity against every pick ticket line already pointing at the same order line.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.PickTicketLines.Models;

namespace CYNOTIA.Mgr.Services.PickTicketLines;

public partial class PickTicketLineService : IPickTicketLineService
{
    public async Task<ErrorOr<Guid>> AddLineAsync(
        Guid pickTicketId,
        CreatePickTicketLine dataLine
    )
    {
        // A pick ticket may reference a given order line at most once, so a second add for the
        // same pair is refused before any other check.
        var lineExists = await _db.PickTicketLines.AnyAsync(od =>
            od.PickTicketId == pickTicketId && od.OrderLineId == dataLine.LineId
        ).ConfigureAwait(false);
        if (lineExists)
            return Error.Validation(
                "General.Validation",
                "Pick ticket already has a line referencing the given order record line."
            );

        // Zero and negative quantities are both rejected; 1 is the smallest accepted value.
        if (dataLine.Quantity < 1)
            return Error.Validation(
                "General.Validation",
                "Pick ticket line quantity must be greater than zero."
            );

        // Location and device are optional; a null id skips its existence check entirely.
        if (dataLine.PickLocationId is { } locId)
        {
            var exists = await _db.Locations.AnyAsync(l => l.Id == locId).ConfigureAwait(false);
            if (!exists)
                return Error.NotFound("General.NotFound", "Can't find pick location.");
        }

        if (dataLine.DeviceId is { } devId)
        {
            var exists = await _db.Devices.AnyAsync(l => l.Id == devId).ConfigureAwait(false);
            if (!exists)
                return Error.NotFound("General.NotFound", "Can't find device.");
        }

        // 1. we need to fetch the pick ticket to make sure it exists
        var pickTicket = await _db.PickTickets.AsNoTracking()
            .Include(pt => pt.PickTicketLines)
            .Select(pt => new
            {
                pt.Id,
                pt.OrderId,
                pt.BatchId,
                pt.Status,
                pt.PickTicketLines,
            })
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
            .ConfigureAwait(false);

        if (pickTicket == null)
            return Error.NotFound("General.NotFound", "Can't find pick ticket.");

        // 2. we need to fetch the order line to make sure it exists
        var olRecord = await _db.OrderLines.AsNoTracking()
            .FirstOrDefaultAsync(or => or.Id == dataLine.LineId)
            .ConfigureAwait(false);
        if (olRecord == null)
            return Error.NotFound("General.NotFound", "Can't find order line.");

        // Only tickets in the Available status accept new lines; any other status is refused.
        if (pickTicket.Status != PickTicketStatus.Available)
            return Error.Validation(
                "General.Validation",
                "Can't add line to a pick ticket that is not pending."
            );

        // The pattern match both rejects non-item order lines and gives a typed ItemOrderLine for
        // the checks below.
        if (olRecord is not ItemOrderLine itemLine)
            return Error.Validation(
                "General.Validation",
                "Can't add pick ticket line for a non-item order line."
            );

        // The empty branch only binds itemMasterId for later use; a line with no item master
        // returns an error.
        if (itemLine.ItemMasterId is { } itemMasterId)
        {
        }
        else
        {
            return Error.Validation(
                "General.Validation",
                "Can't add pick ticket line for an item order line with no ItemMasterId."
            );
        }

        // Per-line capacity from the shared capacity service.
        var capacityResult = await _orderLineCapacityService
            .GetAsync(itemLine.Id)
            .ConfigureAwait(false);
        // Errors from the capacity service are passed back to the caller unchanged.
        if (capacityResult.IsError)
            return capacityResult.Errors;
        var orderLineCap = capacityResult.Value;

        // Adding a line to an order line whose fulfillment type explodes is
        // refused outright: such lines are expanded into component lines when
        // the pick ticket is created.
        if (orderLineCap.IsExploded)
        {
            // Exploded lines are refused even when capacity remains.
            return Error.Validation(
                "General.Validation",
                $"Can't add a pick ticket line for order line {itemLine.LineNumber}: {itemLine.FulfillmentTypeSnapshot} lines are expanded into component lines when the pick ticket is created."
            );
        }

        // 3. check available quantity that can still be targeted for this
        // particular order line. Fetch every pick ticket line referencing the
        // order line and let RemainingFor net them against the capacity.
        var existingLines = await _db.PickTicketLines.AsNoTracking()
            .Where(ptl => ptl.OrderLineId == itemLine.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        // No existing line is excluded because the new line does not exist yet. Only this item
        // master's capacity is checked.
        var availableQty = orderLineCap.RemainingFor(
            itemMasterId,
            existingLines,
            excludingPickTicketLineId: null
        );

        // For example, with 5 available a quantity of 6 is refused and 5 is accepted.
        if (dataLine.Quantity > availableQty)
        {
            return Error.Validation(
                "General.Validation",
                $"Cant add line: quantity would be over filled for the order line. There is only {availableQty} available."
            );
        }

        // 4. add record
        PickTicketLine ptl = new PickTicketLine
        {
            PickTicketId = pickTicket.Id,
            // Snapshot identity and display data from the order line.
            LineNumber = itemLine.LineNumber,
            Quantity = dataLine.Quantity,
            Notes = itemLine.Notes,
            BgColor = itemLine.BgColor,
            FgColor = itemLine.FgColor,
            OrderLineId = itemLine.Id,
            ItemMasterId = itemMasterId,
            PickLocationId = dataLine.PickLocationId,
            DeviceId = dataLine.DeviceId,
        };

        // The line is only staged in the change tracker here and is written by the
        // SaveChangesAsync call below.
        _db.PickTicketLines.Add(ptl);

        // 5. Re-establish the commitment after this insert, counting the new
        // line's quantity as committed.
        var committedAfter =
            orderLineCap.CommittedFor(itemMasterId, existingLines, excludingPickTicketLineId: null)
            + dataLine.Quantity;
        // existingLines was read before the add with AsNoTracking, so it never contains the new
        // line and its quantity is added by hand. For example, 3 already committed plus a new
        // quantity of 2 gives 5. The reclaim step runs before the save so that its changes are
        // stored in the same SaveChangesAsync call as the insert.
        await ReclaimShortPerformedAsync(orderLineCap, itemMasterId, committedAfter)
            .ConfigureAwait(false);

        // 6. save and publish.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        // The event is published only after the save completes, so a failed save publishes
        // nothing.
        await _publisher.Publish(
            new PickTicketStateChangedEvent(
                pickTicket.Id,
                pickTicket.OrderId,
                pickTicket.BatchId
            )
        ).ConfigureAwait(false);

        // The id is read after the save, so it is set whether the key is assigned on add or by the
        // database.
        return ptl.Id;
    }
}
