/*
 * Checks requested pick ticket lines against order-line capacity, and turns requested lines into a
 * ticket's actual lines. The ValidateLinesDataAsync overloads reduce requests given by order line
 * id or by line number to (order line id, quantity) pairs for ValidateCapacityAsync. When a ticket
 * is given, that ticket's own lines are left out of what counts as committed. The
 * UpdatePickTicketLinesAsync overloads build (order line, quantity, device, location) tuples for
 * ReplaceLinesAsync, which does no quantity or capacity check of its own, so those checks come
 * only from the ValidateLinesDataAsync overloads.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.PickTicketLines;
using CYNOTIA.Mgr.Services.PickTickets.Create.Models;

namespace CYNOTIA.Mgr.Services.PickTickets.Core;

/// <summary>
/// Written for the pick ticket services (not shipped): the shared dependencies, and the line
/// checks and line replacement that create and update share. A requested quantity must be above
/// zero and fit in what the order line still has open (<see cref="IOrderLineCapacityService"/>);
/// a bundle line is expanded whole, so it fits only while none of its components is committed.
/// </summary>
public abstract class PickTicketServiceBase
{
    protected readonly ManagerContext _db;
    protected readonly IAppSettingsService _appSettingsService;
    protected readonly IInventoryService _inventoryService;
    protected readonly IPickTicketLineService _pickTicketLineService;
    protected readonly IOrderLineCapacityService _orderLineCapacityService;
    protected readonly IPublisher _publisher;

    protected PickTicketServiceBase(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        IInventoryService inventoryService,
        IPickTicketLineService pickTicketLineService,
        IOrderLineCapacityService orderLineCapacityService,
        IPublisher publisher)
    {
        _db = db;
        _appSettingsService = appSettingsService;
        _inventoryService = inventoryService;
        _pickTicketLineService = pickTicketLineService;
        _orderLineCapacityService = orderLineCapacityService;
        _publisher = publisher;
    }

    /// <summary>
    /// With no ticket yet, every existing pick ticket line on these order lines counts as
    /// committed.
    /// </summary>
    protected Task<ErrorOr<Success>> ValidateLinesDataAsync(IReadOnlyList<CreatePickTicketLineWithIds> lines) =>
        ValidateCapacityAsync(lines.Select(l => (l.LineId, l.Quantity)).ToList(), null);

    /// <summary>
    /// Line numbers are resolved within this order only, and an unknown number is NotFound before
    /// any capacity check runs.
    /// </summary>
    protected async Task<ErrorOr<Success>> ValidateLinesDataAsync(Guid orderId, IReadOnlyList<CreatePickTicketLineWithNames> lines)
    {
        var resolved = await ResolveLineNumbersAsync(orderId, lines).ConfigureAwait(false);
        if (resolved.IsError)
        {
            return resolved.Errors;
        }

        return await ValidateCapacityAsync(resolved.Value, null).ConfigureAwait(false);
    }

    /// <summary>
    /// The ticket's own current lines are left out of the committed set, because the request
    /// replaces them.
    /// </summary>
    protected Task<ErrorOr<Success>> ValidateLinesDataAsync(PickTicket pickTicket, IReadOnlyList<CreatePickTicketLineWithIds> lines) =>
        ValidateCapacityAsync(lines.Select(l => (l.LineId, l.Quantity)).ToList(), pickTicket.Id);

    protected async Task<ErrorOr<Success>> ValidateLinesDataAsync(PickTicket pickTicket, IReadOnlyList<CreatePickTicketLineWithNames> lines)
    {
        var resolved = await ResolveLineNumbersAsync(pickTicket.OrderId, lines).ConfigureAwait(false);
        if (resolved.IsError)
        {
            return resolved.Errors;
        }

        return await ValidateCapacityAsync(resolved.Value, pickTicket.Id).ConfigureAwait(false);
    }

    /// <summary>
    /// Replaces the ticket's lines with the requested ones: a requested order line already on the
    /// ticket gets the new quantity, device and pick location; a new one is added; a line no longer
    /// requested is deleted through the line service.
    /// </summary>
    protected async Task<ErrorOr<Success>> UpdatePickTicketLinesAsync(Guid pickTicketId, Guid orderId, List<PickTicketLine> existingLines, IReadOnlyList<CreatePickTicketLineWithIds> lines)
    {
        // Ids are taken as given. In ReplaceLinesAsync, a new id with no order line, or whose
        // order line has no item, is skipped without an error.
        var requested = lines.Select(l => (l.LineId, l.Quantity, l.DeviceId, l.PickLocationId)).ToList();
        return await ReplaceLinesAsync(pickTicketId, existingLines, requested).ConfigureAwait(false);
    }

    protected async Task<ErrorOr<Success>> UpdatePickTicketLinesAsync(Guid pickTicketId, Guid orderId, List<PickTicketLine> existingLines, IReadOnlyList<CreatePickTicketLineWithNames> lines)
    {
        var lineNumbers = lines.Select(l => l.LineNumber).ToList();
        var orderLineIds = await _db.ItemOrderLines
            .Where(ol => ol.OrderId == orderId && lineNumbers.Contains(ol.LineNumber))
            .Select(ol => new { ol.LineNumber, ol.Id })
            .ToListAsync()
            .ConfigureAwait(false);
        // If the order has two lines with the same number, the first id read is used.
        var idByNumber = orderLineIds.GroupBy(x => x.LineNumber).ToDictionary(g => g.Key, g => g.First().Id);

        // OfType<string> drops null names, so only the names that were actually given are looked
        // up.
        var locationNames = lines.Select(l => l.PickLocation).OfType<string>().ToList();
        var locationIds = await _db.Locations
            .Where(l => locationNames.Contains(l.Name))
            .Select(l => new { l.Name, l.Id })
            .ToListAsync()
            .ConfigureAwait(false);
        var deviceNames = lines.Select(l => l.Device).OfType<string>().ToList();
        var deviceIds = await _db.Devices
            .Where(d => deviceNames.Contains(d.Name))
            .Select(d => new { d.Name, d.Id })
            .ToListAsync()
            .ConfigureAwait(false);

        // A request whose line number matches no order line is dropped, unlike
        // ResolveLineNumbersAsync, which returns NotFound. A device or location name that is
        // missing or not found becomes null, which clears it on a line already on the ticket.
        var requested = lines
            .Where(l => idByNumber.ContainsKey(l.LineNumber))
            .Select(l => (idByNumber[l.LineNumber], l.Quantity,
                deviceIds.Where(d => d.Name == l.Device).Select(d => (int?)d.Id).FirstOrDefault(),
                locationIds.Where(x => x.Name == l.PickLocation).Select(x => (int?)x.Id).FirstOrDefault()))
            .ToList();
        return await ReplaceLinesAsync(pickTicketId, existingLines, requested).ConfigureAwait(false);
    }

    private async Task<ErrorOr<Success>> ReplaceLinesAsync(
        Guid pickTicketId,
        List<PickTicketLine> existingLines,
        List<(Guid OrderLineId, int Quantity, int? DeviceId, int? PickLocationId)> requested)
    {
        var requestedIds = requested.Select(r => r.OrderLineId).ToHashSet();
        // Dropped lines are deleted first, one at a time, through DeleteAsync. Each call saves and
        // publishes on its own and refuses pick-active lines or lines with picks. A refusal
        // returns at once, and deletions made before it stay saved.
        foreach (var line in existingLines.Where(l => !requestedIds.Contains(l.OrderLineId)))
        {
            var deleteResult = await _pickTicketLineService.DeleteAsync(line.Id).ConfigureAwait(false);
            if (deleteResult.IsError)
            {
                return deleteResult.Errors;
            }
        }

        // These order lines are used only to build new pick ticket lines.
        var orderLines = await _db.ItemOrderLines
            .Where(ol => requestedIds.Contains(ol.Id))
            .ToDictionaryAsync(ol => ol.Id)
            .ConfigureAwait(false);

        foreach (var r in requested)
        {
            // Lines are matched by order line. If the ticket holds two lines for the same order
            // line, only the first is updated.
            var existing = existingLines.FirstOrDefault(l => l.OrderLineId == r.OrderLineId);
            if (existing is not null)
            {
                // Only the quantity, device and location change on a kept line. Its notes and pick
                // status stay as they are.
                existing.Quantity = r.Quantity;
                existing.DeviceId = r.DeviceId;
                existing.PickLocationId = r.PickLocationId;
                continue;
            }

            if (!orderLines.TryGetValue(r.OrderLineId, out var orderLine) || orderLine.ItemMasterId is not { } itemMasterId)
            {
                continue;
            }

            // A new line copies its number, pick status, notes, colours, lot and serial from the
            // order line.
            _db.PickTicketLines.Add(new PickTicketLine
            {
                LineNumber = orderLine.LineNumber,
                Quantity = r.Quantity,
                PickStatus = orderLine.PickStatus,
                Notes = orderLine.Notes,
                BgColor = orderLine.BgColor,
                FgColor = orderLine.FgColor,
                OrderLineId = orderLine.Id,
                PickTicketId = pickTicketId,
                ItemMasterId = itemMasterId,
                LotId = orderLine.LotId,
                SerialId = orderLine.SerialId,
                PickLocationId = r.PickLocationId,
                DeviceId = r.DeviceId
            });
        }

        // One save stores all edits and additions. Edits to existingLines reach the database only
        // if those entities are tracked by this context.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    private async Task<ErrorOr<List<(Guid OrderLineId, int Quantity)>>> ResolveLineNumbersAsync(Guid orderId, IReadOnlyList<CreatePickTicketLineWithNames> lines)
    {
        var lineNumbers = lines.Select(l => l.LineNumber).ToList();
        var orderLines = await _db.ItemOrderLines
            .AsNoTracking()
            .Where(ol => ol.OrderId == orderId && lineNumbers.Contains(ol.LineNumber))
            .Select(ol => new { ol.LineNumber, ol.Id })
            .ToListAsync()
            .ConfigureAwait(false);

        var result = new List<(Guid OrderLineId, int Quantity)>();
        foreach (var line in lines)
        {
            // Every requested number must match, and the first unknown one fails the whole
            // request. Repeated numbers produce repeated pairs, which ValidateCapacityAsync later
            // sums.
            var match = orderLines.FirstOrDefault(ol => ol.LineNumber == line.LineNumber);
            if (match is null)
            {
                return Error.NotFound("General.NotFound", $"Can't find order line {line.LineNumber}.");
            }

            result.Add((match.Id, line.Quantity));
        }

        return result;
    }

    private async Task<ErrorOr<Success>> ValidateCapacityAsync(List<(Guid OrderLineId, int Quantity)> lines, Guid? excludingPickTicketId)
    {
        // Zero and negative quantities are rejected before any query runs.
        if (lines.Any(l => l.Quantity <= 0))
        {
            return Error.Validation("General.Validation", "Pick ticket line quantity must be greater than zero.");
        }

        var orderLineIds = lines.Select(l => l.OrderLineId).Distinct().ToList();
        var capacities = await _orderLineCapacityService.GetManyAsync(orderLineIds).ConfigureAwait(false);
        if (capacities.IsError)
        {
            return capacities.Errors;
        }

        // FirstOrDefault yields Guid.Empty when every id has a capacity. Ids are missing here when
        // GetManyAsync found no order line for them.
        var missing = orderLineIds.FirstOrDefault(id => !capacities.Value.ContainsKey(id));
        if (missing != Guid.Empty)
        {
            return Error.NotFound("General.NotFound", $"Can't find order line {missing}.");
        }

        // Committed lines are all pick ticket lines on these order lines across every ticket,
        // except those on the excluded ticket.
        var committedLines = await _db.PickTicketLines
            .AsNoTracking()
            .Where(ptl => orderLineIds.Contains(ptl.OrderLineId)
                && (excludingPickTicketId == null || ptl.PickTicketId != excludingPickTicketId))
            .ToListAsync()
            .ConfigureAwait(false);

        // Requests on the same order line are summed. For example, 3 and 4 on a plain line with 6
        // remaining gives 7, which fails.
        foreach (var group in lines.GroupBy(l => l.OrderLineId))
        {
            var capacity = capacities.Value[group.Key];
            // For a bundle, the requested quantity is never compared. The check passes only when
            // every component's remaining amount still equals its full capacity. A bundle with no
            // components passes, because All is true on an empty set. A plain line is checked with
            // a null item.
            bool fits = capacity.IsExploded
                ? capacity.QuantityByItem.Keys.All(item => capacity.RemainingFor(item, committedLines) == capacity.CapacityFor(item))
                : group.Sum(l => l.Quantity) <= capacity.RemainingFor(null, committedLines);
            if (!fits)
            {
                return Error.Validation("General.Validation", $"Requested quantity exceeds the open capacity of order line {group.Key}.");
            }
        }

        return Result.Success;
    }
}
