/*
 * Adds the line-level operations of the pick ticket line service: edit, device removal, delete,
 * merge, and open-quantity totals per item. UpdateAsync checks a new quantity against both the
 * picks already made and the order line's remaining capacity before saving. UpdateAsync and
 * DeleteAsync raise PickTicketStateChangedEvent only after SaveChangesAsync returns. The
 * open-quantity totals all start from OpenLines, so they share one rule for which tickets count.
 * ReclaimShortPerformedAsync only edits tracked entities, so its changes reach the database with
 * the next SaveChangesAsync on the same context.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Merging;
using CYNOTIA.Cmn.Services.Merging.Builders;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.PickTicketLines.Models;

namespace CYNOTIA.Mgr.Services.PickTicketLines;

/// <summary>
/// Written for IPickTicketLineService (not shipped): the constructor, the interface members that
/// the shipped pieces name differently (joined to them), and the members no piece holds. Open
/// quantity of a line is its quantity less what has been picked against it, on tickets that are
/// not complete.
/// </summary>
public partial class PickTicketLineService
{
    private readonly ManagerContext _db;
    private readonly IPublisher _publisher;
    private readonly IOrderLineCapacityService _orderLineCapacityService;
    private readonly IInventoryService _inventoryService;

    public PickTicketLineService(
        ManagerContext db,
        IPublisher publisher,
        IOrderLineCapacityService orderLineCapacityService,
        IInventoryService inventoryService)
    {
        _db = db;
        _publisher = publisher;
        _orderLineCapacityService = orderLineCapacityService;
        _inventoryService = inventoryService;
    }

    public Task<ErrorOr<Guid>> CreateAsync(Guid pickTicketId, CreatePickTicketLine dataLine) => AddLineAsync(pickTicketId, dataLine);

    public Task<ErrorOr<Success>> UpdatePickedQuantityAsync(Guid pickId, int quantity) => UpdateQuantityOnPick(pickId, quantity);

    /// <summary>
    /// ResetPicksAsync takes its arguments in a different order: location first, then the line id,
    /// the user and the allocate flag.
    /// </summary>
    public Task<ErrorOr<Success>> UnpickToLocationAsync(Guid pickTicketLineId, int locationId, bool allocateOrder, string updatedBy) =>
        ResetPicksAsync(locationId, pickTicketLineId, updatedBy, allocateOrder);

    public async Task<ErrorOr<Success>> UpdateAsync(UpdatePickTicketLine data)
    {
        // Zero and negative quantities are rejected before any query runs.
        if (data.Quantity < 1)
        {
            return Error.Validation("General.Validation", "Pick ticket line quantity must be greater than zero.");
        }

        // The line is tracked so that the edits below are saved. PickTicket is included only to
        // read OrderId and BatchId for the event.
        var line = await _db.PickTicketLines
            .Include(ptl => ptl.Picks)
            .Include(ptl => ptl.PickTicket)
            .FirstOrDefaultAsync(ptl => ptl.Id == data.Id)
            .ConfigureAwait(false);
        if (line is null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket line.");
        }

        // A location is checked only when an id is given. A null PickLocationId passes the check
        // and clears the line's location below, and DeviceId is handled the same way.
        if (data.PickLocationId is { } locId && !await _db.Locations.AnyAsync(l => l.Id == locId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Can't find pick location.");
        }

        if (data.DeviceId is { } devId && !await _db.Devices.AnyAsync(d => d.Id == devId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Can't find device.");
        }

        var picked = line.Picks.Sum(p => p.Quantity);
        // The quantity can't drop below what is already picked. For example, a line with picks of
        // 2 and 1 rejects any quantity under 3.
        if (data.Quantity < picked)
        {
            return Error.Validation("General.Validation", $"Can't set the quantity below the {picked} already picked.");
        }

        var capacity = await _orderLineCapacityService.GetAsync(line.OrderLineId).ConfigureAwait(false);
        if (capacity.IsError)
        {
            return capacity.Errors;
        }

        // Every pick ticket line on the same order line, on any ticket, is read fresh and
        // untracked. The edited line's id is passed to RemainingFor together with that list.
        var orderLineLines = await _db.PickTicketLines.AsNoTracking()
            .Where(ptl => ptl.OrderLineId == line.OrderLineId)
            .ToListAsync()
            .ConfigureAwait(false);
        var available = capacity.Value.RemainingFor(line.ItemMasterId, orderLineLines, line.Id);
        if (data.Quantity > available)
        {
            return Error.Validation("General.Validation", $"Can't update line: quantity would be over filled for the order line. There is only {available} available.");
        }

        // Notes are overwritten as given, so a null Notes clears the existing text.
        line.Quantity = data.Quantity;
        line.PickLocationId = data.PickLocationId;
        line.DeviceId = data.DeviceId;
        line.Notes = data.Notes;
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The event is published only after the save succeeds. If SaveChangesAsync throws, no
        // event is raised.
        await _publisher.Publish(new PickTicketStateChangedEvent(line.PickTicketId, line.PickTicket?.OrderId, line.PickTicket?.BatchId))
            .ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> RemoveFromDeviceAsync(Guid pickTicketLineId)
    {
        var line = await _db.PickTicketLines.FirstOrDefaultAsync(ptl => ptl.Id == pickTicketLineId).ConfigureAwait(false);
        if (line is null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket line.");
        }

        // A line that is pick active keeps its device. Only DeviceId is cleared here, and no event
        // is published.
        if (line.PickActive)
        {
            return Error.Validation("General.Validation", $"Can't remove line {line.LineNumber} from its device because it is pick active.");
        }

        line.DeviceId = null;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// The source line is absorbed by the destination: the listed fields are taken from the
    /// source, quantities add up, picks move over, and the source line is removed.
    /// </summary>
    public async Task<ErrorOr<Success>> MergePickTicketLinesAsync(
        Guid sourceLineId,
        Guid destinationLineId,
        List<string> overrideFields,
        MergeConfiguration<PickTicketLine> mergeConfig,
        MergePickTicketLineConfig config)
    {
        // Both lines are loaded tracked with their picks, because the picks are moved and the
        // source is removed in one save.
        var source = await _db.PickTicketLines.Include(ptl => ptl.Picks)
            .FirstOrDefaultAsync(ptl => ptl.Id == sourceLineId).ConfigureAwait(false);
        if (source is null)
        {
            return Error.NotFound("General.NotFound", "Could not find source pick ticket line.");
        }

        var destination = await _db.PickTicketLines.Include(ptl => ptl.Picks)
            .FirstOrDefaultAsync(ptl => ptl.Id == destinationLineId).ConfigureAwait(false);
        if (destination is null)
        {
            return Error.NotFound("General.NotFound", "Could not find destination pick ticket line.");
        }

        if (config.CombineNotes)
        {
            // Only non-blank notes are joined, destination first. For example, "A" and "B" give
            // "A; B", and "A" with a blank source gives "A". Notes is then dropped from the
            // override list so that MergeApplier can't replace the joined text with the source's
            // notes.
            destination.Notes = string.Join("; ", new[] { destination.Notes, source.Notes }.Where(s => !string.IsNullOrWhiteSpace(s)));
            overrideFields = overrideFields.Where(f => f != nameof(PickTicketLine.Notes)).ToList();
        }

        // MergeApplier runs after notes are combined and before quantities change, so a failed
        // apply returns with no quantity or pick moved.
        var applyResult = MergeApplier.Apply(source, destination, overrideFields, mergeConfig);
        if (applyResult.IsError)
        {
            return applyResult.Errors;
        }

        // Quantities always add up whatever the override list says. For example, a source of 3 and
        // a destination of 5 leave the destination at 8.
        destination.Quantity += source.Quantity;
        // ToList iterates a snapshot, so the loop is unaffected if the Picks collection changes
        // while each pick's line key is reassigned.
        foreach (var pick in source.Picks.ToList())
        {
            pick.PickTicketLineId = destination.Id;
        }

        // The picks point at the destination before the source is removed, and a single
        // SaveChangesAsync stores both the move and the removal.
        _db.PickTicketLines.Remove(source);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<int> GetTotalOpenPickTicketLineQtyForItemAsync(int itemId, bool excludeHeldPickTickets)
    {
        // An item with no open lines is missing from the dictionary, so GetValueOrDefault returns
        // 0 for it.
        var totals = await GetTotalOpenPickTicketLineQtyForItemsAsync([itemId], excludeHeldPickTickets).ConfigureAwait(false);
        return totals.GetValueOrDefault(itemId);
    }

    public async Task<int> GetTotalOpenPickTicketLineQtyForItemByZonesAsync(int itemId, IEnumerable<int> zoneIds, bool excludeHeldPickTickets)
    {
        var totals = await GetTotalOpenPickTicketLineQtyForItemsByZonesAsync([itemId], zoneIds, excludeHeldPickTickets).ConfigureAwait(false);
        return totals.GetValueOrDefault(itemId);
    }

    public async Task<Dictionary<int, int>> GetTotalOpenPickTicketLineQtyForItemsAsync(IEnumerable<int> itemIds, bool excludeHeldPickTickets)
    {
        // Each line's open quantity is its quantity less the sum of its picks, and these are
        // summed per item in the database. For example, lines of 10 with 4 picked and 5 with none
        // picked give 6 + 5 = 11.
        var rows = await OpenLines(itemIds, excludeHeldPickTickets)
            .GroupBy(ptl => ptl.ItemMasterId)
            .Select(g => new { ItemId = g.Key, Quantity = g.Sum(ptl => ptl.Quantity - ptl.Picks.Sum(p => p.Quantity)) })
            .ToListAsync()
            .ConfigureAwait(false);
        return rows.ToDictionary(r => r.ItemId, r => r.Quantity);
    }

    public async Task<Dictionary<int, int>> GetTotalOpenPickTicketLineQtyForItemsByZonesAsync(IEnumerable<int> itemIds, IEnumerable<int> zoneIds, bool excludeHeldPickTickets)
    {
        var zones = zoneIds.ToList();
        // Lines with no pick location, or whose location has no zone, are left out entirely. An
        // empty zone list therefore gives an empty result.
        var rows = await OpenLines(itemIds, excludeHeldPickTickets)
            .Where(ptl => ptl.PickLocation != null && ptl.PickLocation.ZoneId != null && zones.Contains(ptl.PickLocation.ZoneId.Value))
            .GroupBy(ptl => ptl.ItemMasterId)
            .Select(g => new { ItemId = g.Key, Quantity = g.Sum(ptl => ptl.Quantity - ptl.Picks.Sum(p => p.Quantity)) })
            .ToListAsync()
            .ConfigureAwait(false);
        return rows.ToDictionary(r => r.ItemId, r => r.Quantity);
    }

    public async Task<ErrorOr<Dictionary<int, List<OpenPickTicketLineQuantityFiltered>>>> GetTotalOpenPickTicketLineQtyForItemsByBreakdownAsync(IEnumerable<int> itemIds, bool byFacility, bool excludeHeldPickTickets)
    {
        // One row per open line is read, and the grouping is done in memory. When byFacility is
        // false, FacilityId and FacilityName are both null, so each item ends up with a single
        // entry.
        var rows = await OpenLines(itemIds, excludeHeldPickTickets)
            .Select(ptl => new
            {
                ptl.ItemMasterId,
                FacilityId = byFacility ? ptl.PickTicket!.FacilityId : null,
                FacilityName = byFacility && ptl.PickTicket!.Facility != null ? ptl.PickTicket.Facility.Name : null,
                Quantity = ptl.Quantity - ptl.Picks.Sum(p => p.Quantity)
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // Rows are grouped first by item and then by facility id and name. FacilityName is null
        // when byFacility is false or the ticket has no facility. The method never returns an
        // error.
        return rows
            .GroupBy(r => r.ItemMasterId)
            .ToDictionary(
                g => g.Key,
                g => g.GroupBy(r => new { r.FacilityId, r.FacilityName })
                    .Select(f => new OpenPickTicketLineQuantityFiltered
                    {
                        FacilityId = f.Key.FacilityId,
                        FacilityName = f.Key.FacilityName!,
                        Quantity = f.Sum(r => r.Quantity)
                    })
                    .ToList());
    }

    public async Task<ErrorOr<Success>> DeleteAsync(Guid pickTicketLineId)
    {
        var line = await _db.PickTicketLines
            .Include(ptl => ptl.Picks)
            .Include(ptl => ptl.PickTicket)
            .FirstOrDefaultAsync(ptl => ptl.Id == pickTicketLineId)
            .ConfigureAwait(false);
        if (line is null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket line.");
        }

        // Deletion is refused for a pick-active line or for a line with any picks, so nothing that
        // was picked is lost by this path.
        if (line.PickActive)
        {
            return Error.Validation("General.Validation", $"Can't delete line {line.LineNumber} because it is pick active.");
        }

        if (line.Picks.Count > 0)
        {
            return Error.Validation("General.Validation", $"Can't delete line {line.LineNumber} because it has picks.");
        }

        _db.PickTicketLines.Remove(line);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // PickTicket was loaded before the delete, so its OrderId and BatchId can still be read
        // for the event after the line is gone.
        await _publisher.Publish(new PickTicketStateChangedEvent(line.PickTicketId, line.PickTicket?.OrderId, line.PickTicket?.BatchId))
            .ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Gives back shorts performed on the order line, oldest first, so that what is committed on
    /// pick tickets plus what was shorted does not exceed the line's capacity for the item.
    /// </summary>
    private async Task ReclaimShortPerformedAsync(OrderLineCapacity capacity, int itemMasterId, int committedAfter)
    {
        // The short is reached through the order line's Short navigation. An order line without a
        // short has nothing to give back.
        var lineShort = await _db.ItemOrderLines
            .Where(ol => ol.Id == capacity.OrderLineId)
            .Select(ol => ol.Short)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);
        if (lineShort is null)
        {
            return;
        }

        // The query is tracked, so the removals and reductions below are saved by the caller's
        // next SaveChangesAsync, not by this method.
        var shortsPerformed = await _db.PickTicketLineShortsPerformed
            .Where(sp => sp.ShortId == lineShort.Id)
            .OrderBy(sp => sp.CreatedDateTime)
            .ToListAsync()
            .ConfigureAwait(false);

        // This is the amount by which committed plus shorted quantity exceeds the capacity. For
        // example, capacity 10, committed 8 and shorts of 3 and 2 give 8 + 5 - 10 = 3.
        int quantityToRemove = committedAfter + shortsPerformed.Sum(sp => sp.ShortedQuantity) - capacity.CapacityFor(itemMasterId);
        foreach (var sp in shortsPerformed)
        {
            if (quantityToRemove <= 0)
            {
                break;
            }

            // The oldest shorts go first. With 3 to remove and shorts of 3 then 2, the first is
            // removed and the loop stops. With 4 to remove, the first is removed and the second
            // drops from 2 to 1.
            if (sp.ShortedQuantity <= quantityToRemove)
            {
                quantityToRemove -= sp.ShortedQuantity;
                _db.PickTicketLineShortsPerformed.Remove(sp);
            }
            else
            {
                sp.ShortedQuantity -= quantityToRemove;
                quantityToRemove = 0;
            }
        }
    }

    /// <summary>
    /// itemIds is materialized so that Contains can be translated to SQL. Tickets that are Complete
    /// never count, and OnHold tickets are left out only on request.
    /// </summary>
    private IQueryable<PickTicketLine> OpenLines(IEnumerable<int> itemIds, bool excludeHeldPickTickets)
    {
        var ids = itemIds.ToList();
        return _db.PickTicketLines.AsNoTracking()
            .Where(ptl => ids.Contains(ptl.ItemMasterId)
                && ptl.PickTicket!.Status != PickTicketStatus.Complete
                && (!excludeHeldPickTickets || ptl.PickTicket.Status != PickTicketStatus.OnHold));
    }
}
