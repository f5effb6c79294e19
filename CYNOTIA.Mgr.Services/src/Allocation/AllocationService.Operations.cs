/*
 * Turns an order, a pick ticket or a set of lines into tracked PickTicketLine entities, applies
 * the hold rules of each entry point, then runs them through DeallocateLines, AllocateLinesAsync
 * or both. Every helper changes entities tracked by the one ManagerContext, and nothing reaches
 * the database until a SaveChangesAsync in an entry point or in AllocateLinesAsync. Allocation
 * groups open lines by process, then per line stamps a time, looks up a home location or reads
 * inventory, saving after each line that takes stock. Counts of what happened build up in the
 * result object handed down the chain.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Allocation.Models;

namespace CYNOTIA.Mgr.Services.Allocation;

/// <summary>
/// The IAllocationService members (written here: no shipped piece held them). A line is allocated when its
/// PickLocationId is resolved: from inventory (auto or manual process), from the item's home location (home
/// process), or with no location (passthrough). A line larger than the stock of one location is split: the
/// allocated part keeps the line, each further location gets a new line, and what no stock covers stays on
/// an unallocated line. A held pick ticket is one in PickTicketStatus.OnHold.
/// </summary>
public partial class AllocationService : IAllocationService
{
    /// <summary>
    /// The single context every query and change goes through; helpers change entities it tracks,
    /// and those changes are persisted only at the next SaveChangesAsync.
    /// </summary>
    private readonly ManagerContext _db;
    private readonly ILogger<AllocationService> _logger;

    public AllocationService(ManagerContext db, ILogger<AllocationService> logger)
    {
        _db = db;
        _logger = logger;
    }

    /// <summary>One inventory row read for allocation, with its score under an auto process.</summary>
    private sealed class InventoryInfo
    {
        public required Inventory Inventory { get; init; }
        public double Score { get; set; }
    }

    public async Task<ErrorOr<DeallocationResult>> DeallocateOrderAsync(Guid orderId, bool holdPickTickets, string updatedBy)
    {
        // Checked first because an order with no pick tickets would otherwise give an empty
        // success rather than NotFound.
        if (!await _db.Orders.AnyAsync(o => o.Id == orderId).ConfigureAwait(false))
            return Error.NotFound("Allocation.OrderNotFound", "Order not found.");

        // Picks must be loaded with the lines: DeallocateLines keeps any line with picks, and that
        // test reads the loaded collection.
        var tickets = await TicketsWithLinesAsync(pt => pt.OrderId == orderId).ConfigureAwait(false);
        // Order level passes false for deallocatePickActive, so lines active on a device keep
        // their allocation.
        return await DeallocateTicketsAsync(tickets, false, holdPickTickets, updatedBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<DeallocationResult>> DeallocatePickTicketAsync(Guid pickTicketId, bool deallocatePickActive, bool holdPickTickets, string updatedBy)
    {
        // The ticket query doubles as the existence check: zero rows means NotFound.
        var tickets = await TicketsWithLinesAsync(pt => pt.Id == pickTicketId).ConfigureAwait(false);
        if (tickets.Count == 0)
            return Error.NotFound("Allocation.PickTicketNotFound", "Pick ticket not found.");

        return await DeallocateTicketsAsync(tickets, deallocatePickActive, holdPickTickets, updatedBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<DeallocationResult>> DeallocatePickTicketLinesAsync(IReadOnlyList<Guid> lineIds, bool deallocatePickActive, bool holdPickTickets, string updatedBy)
    {
        // Deduplicated so the found-count check compares like with like: ids [a, a, b] give two
        // ids, two lines found passes, and DuplicateLineCount becomes 1.
        var ids = lineIds.Distinct().ToList();
        var lines = await LinesAsync(ids).ConfigureAwait(false);
        // Any id without a line fails the whole call before anything changes.
        if (lines.Count != ids.Count)
            return Error.NotFound("Allocation.PickTicketLineNotFound", "One or more pick ticket lines could not be found.");

        // Holds are ignored at line level.
        var result = new DeallocationResult { DuplicateLineCount = lineIds.Count - ids.Count };
        result.DeallocationCount = DeallocateLines(lines, deallocatePickActive);
        // One save covers every line cleared above.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return result;
    }

    public async Task<ErrorOr<AllocationResult>> AllocateOrderAsync(Guid orderId, bool releaseHeldPickTickets, string updatedBy)
    {
        if (!await _db.Orders.AnyAsync(o => o.Id == orderId).ConfigureAwait(false))
            return Error.NotFound("Allocation.OrderNotFound", "Order not found.");

        var tickets = await TicketsWithLinesAsync(pt => pt.OrderId == orderId).ConfigureAwait(false);
        var result = new AllocationResult();
        // Releasing held tickets changes them here; the release is saved by AllocateLinesAsync's
        // final save and stays unsaved if process assignment returns errors. Held tickets not
        // released are skipped without error, unlike AllocatePickTicketAsync.
        var lines = TakeLinesOfOpenTickets(tickets, releaseHeldPickTickets, updatedBy, result);
        return await AllocateLinesAsync(lines, result).ConfigureAwait(false);
    }

    public async Task<ErrorOr<AllocationResult>> AllocatePickTicketAsync(Guid pickTicketId, bool releaseHeldPickTickets, string updatedBy)
    {
        var tickets = await TicketsWithLinesAsync(pt => pt.Id == pickTicketId).ConfigureAwait(false);
        if (tickets.Count == 0)
            return Error.NotFound("Allocation.PickTicketNotFound", "Pick ticket not found.");

        // Checked up front because TakeLinesOfOpenTickets would otherwise drop the held ticket's
        // lines and return an empty success; a completed ticket still gives an empty success.
        if (tickets[0].Status == PickTicketStatus.OnHold && !releaseHeldPickTickets)
            return Error.Conflict("Allocation.PickTicketHeld", "The pick ticket is on hold; release it to allocate.");

        var result = new AllocationResult();
        var lines = TakeLinesOfOpenTickets(tickets, releaseHeldPickTickets, updatedBy, result);
        return await AllocateLinesAsync(lines, result).ConfigureAwait(false);
    }

    public async Task<ErrorOr<AllocationResult>> AllocatePickTicketLinesAsync(IReadOnlyList<Guid> lineIds, bool releaseHeldPickTickets, string updatedBy)
    {
        var ids = lineIds.Distinct().ToList();
        var lines = await LinesAsync(ids).ConfigureAwait(false);
        if (lines.Count != ids.Count)
            return Error.NotFound("Allocation.PickTicketLineNotFound", "One or more pick ticket lines could not be found.");

        var result = new AllocationResult();
        // A tracking query gives all lines of one ticket the same PickTicket instance, so Distinct
        // leaves one entry per ticket and a release is counted once.
        var tickets = lines.Select(l => l.PickTicket!).Distinct().ToList();
        // Only ticket ids are used: a ticket's line list may hold more lines than were asked for,
        // so the requested lines are filtered against the open ticket ids.
        var openTicketIds = TakeLinesOfOpenTickets(tickets, releaseHeldPickTickets, updatedBy, result)
            .Select(l => l.PickTicketId).ToHashSet();
        // Lines of held tickets (not released) are skipped.
        return await AllocateLinesAsync(lines.Where(l => openTicketIds.Contains(l.PickTicketId)).ToList(), result).ConfigureAwait(false);
    }

    public async Task<ErrorOr<AllocationResult>> ReallocateOrderAsync(Guid orderId)
    {
        if (!await _db.Orders.AnyAsync(o => o.Id == orderId).ConfigureAwait(false))
            return Error.NotFound("Allocation.OrderNotFound", "Order not found.");

        var tickets = await TicketsWithLinesAsync(pt => pt.OrderId == orderId).ConfigureAwait(false);
        // All lines of all the order's tickets go in; ReallocateAsync drops those whose ticket is
        // not Available or InProgress.
        return await ReallocateAsync(tickets.SelectMany(t => t.PickTicketLines).ToList(), false).ConfigureAwait(false);
    }

    public async Task<ErrorOr<AllocationResult>> ReallocatePickTicketAsync(Guid pickTicketId, bool deallocatePickActive)
    {
        var tickets = await TicketsWithLinesAsync(pt => pt.Id == pickTicketId).ConfigureAwait(false);
        if (tickets.Count == 0)
            return Error.NotFound("Allocation.PickTicketNotFound", "Pick ticket not found.");

        // Filtering by Id gives at most one ticket.
        return await ReallocateAsync(tickets[0].PickTicketLines, deallocatePickActive).ConfigureAwait(false);
    }

    public async Task<ErrorOr<AllocationResult>> ReallocatePickTicketLinesAsync(IReadOnlyList<Guid> lineIds, bool deallocatePickActive)
    {
        var ids = lineIds.Distinct().ToList();
        var lines = await LinesAsync(ids).ConfigureAwait(false);
        if (lines.Count != ids.Count)
            return Error.NotFound("Allocation.PickTicketLineNotFound", "One or more pick ticket lines could not be found.");

        return await ReallocateAsync(lines, deallocatePickActive).ConfigureAwait(false);
    }

    /// <summary>
    /// Held and completed tickets are left alone (an empty result); the open lines of the others are
    /// deallocated and allocated again.
    /// </summary>
    private async Task<ErrorOr<AllocationResult>> ReallocateAsync(List<PickTicketLine> lines, bool deallocatePickActive)
    {
        // Only lines of Available or InProgress tickets take part, so lines of held or completed
        // tickets are neither cleared nor allocated.
        var workLines = lines.Where(l => l.PickTicket!.Status is PickTicketStatus.Available or PickTicketStatus.InProgress).ToList();
        // The same line objects are cleared and then allocated, so a line cleared here passes the
        // open filter in AllocateLinesAsync; lines that stay allocated (picked, or active without
        // deallocatePickActive) are skipped as not open. Clearing is saved only by the saves in
        // AllocateLinesAsync.
        var result = new AllocationResult { DeallocationCount = DeallocateLines(workLines, deallocatePickActive) };
        return await AllocateLinesAsync(workLines, result).ConfigureAwait(false);
    }

    /// <summary>
    /// Takes an expression rather than a delegate so the filter is translated to SQL instead of
    /// running over every ticket in memory.
    /// </summary>
    private Task<List<PickTicket>> TicketsWithLinesAsync(System.Linq.Expressions.Expression<Func<PickTicket, bool>> filter) =>
        _db.PickTickets
            .Include(pt => pt.PickTicketLines).ThenInclude(l => l.Picks)
            .Where(filter)
            .ToListAsync();

    /// <summary>
    /// PickTicket is included because callers read its status and id; ids.Contains becomes an IN
    /// list in SQL.
    /// </summary>
    private Task<List<PickTicketLine>> LinesAsync(List<Guid> ids) =>
        _db.PickTicketLines
            .Include(l => l.Picks)
            .Include(l => l.PickTicket)
            .Where(l => ids.Contains(l.Id))
            .ToListAsync();

    /// <summary>
    /// The lines of the tickets that can be allocated: completed tickets are left out, held ones too unless
    /// releaseHeld, in which case they are released (Available) and counted.
    /// </summary>
    private static List<PickTicketLine> TakeLinesOfOpenTickets(List<PickTicket> tickets, bool releaseHeld, string updatedBy, AllocationResult result)
    {
        var lines = new List<PickTicketLine>();
        foreach (var ticket in tickets)
        {
            // Completed tickets give no lines and are not counted.
            if (ticket.Status == PickTicketStatus.Complete) continue;
            if (ticket.Status == PickTicketStatus.OnHold)
            {
                if (!releaseHeld) continue;
                // Release happens before allocation, so a released ticket stays Available even
                // when none of its lines finds stock.
                ticket.Status = PickTicketStatus.Available;
                ticket.UpdatedBy = updatedBy;
                ticket.UpdatedDateTime = DateTime.UtcNow;
                result.ReleasedPickTicketCount++;
            }

            lines.AddRange(ticket.PickTicketLines);
        }

        return lines;
    }

    /// <summary>
    /// Held tickets stay held when holdPickTickets is set (and are counted); otherwise they are released.
    /// Tickets not held are never put on hold here.
    /// </summary>
    private async Task<ErrorOr<DeallocationResult>> DeallocateTicketsAsync(List<PickTicket> tickets, bool deallocatePickActive, bool holdPickTickets, string updatedBy)
    {
        // Lines of every ticket are cleared, held or not; only the status handling below depends
        // on holdPickTickets.
        var result = new DeallocationResult
        {
            DeallocationCount = DeallocateLines(tickets.SelectMany(t => t.PickTicketLines).ToList(), deallocatePickActive)
        };

        // Only held tickets are looked at, so Available, InProgress and Complete tickets keep
        // their status.
        foreach (var ticket in tickets.Where(t => t.Status == PickTicketStatus.OnHold))
        {
            if (holdPickTickets)
            {
                // Counts tickets left on hold, not tickets newly put on hold.
                result.HeldPickTicketCount++;
                continue;
            }

            ticket.Status = PickTicketStatus.Available;
            ticket.UpdatedBy = updatedBy;
            ticket.UpdatedDateTime = DateTime.UtcNow;
        }

        // One save persists cleared lines and released tickets together.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Clears the resolved location of allocated lines that have no picks. A line active on a device is
    /// deallocated only with deallocatePickActive, which also takes it off the device.
    /// </summary>
    private static int DeallocateLines(List<PickTicketLine> lines, bool deallocatePickActive)
    {
        var count = 0;
        foreach (var line in lines)
        {
            // A line counts as allocated if either field is set; a passthrough line has a
            // timestamp but no location and is still cleared.
            if (line.LastAllocationUtc is null && line.PickLocationId is null) continue;
            // Lines with any pick keep their allocation, whatever deallocatePickActive says.
            if (line.Picks.Count > 0) continue;
            if (line.PickActive)
            {
                if (!deallocatePickActive) continue;
                // Cleared together with the location, so the line passes the open filter of the
                // next allocation.
                line.PickActive = false;
            }

            line.PickLocationId = null;
            line.LastAllocationUtc = null;
            line.UpdatedDateTime = DateTime.UtcNow;
            count++;
        }

        return count;
    }

    /// <summary>
    /// Allocates the lines that are open (not allocated, not picked, not active on a device) by the
    /// allocation process of each; lines whose process can't be resolved are left as they are.
    /// </summary>
    private async Task<ErrorOr<AllocationResult>> AllocateLinesAsync(List<PickTicketLine> lines, AllocationResult result)
    {
        // A line is open only if nothing marks it allocated, picked or active and it has quantity,
        // so a line of 0 is skipped; keyed by Id so the grouped ids below map back to the tracked
        // line.
        var open = lines
            .Where(l => l.LastAllocationUtc is null && l.PickLocationId is null && !l.PickActive
                        && l.PickStatus == PickStatus.NotPicked && l.Picks.Count == 0 && l.Quantity > 0)
            .ToDictionary(l => l.Id);

        // One LineInfo per open line, handed to the process assignment and read again below for
        // FacilityId, so the assignment must run before any inventory query.
        var lineInfoMap = open.Keys.ToDictionary(id => id, _ => new LineInfo());
        var byProcess = await ApplyLineStatusFilterAndAssignAllocationProcessAsync(lineInfoMap).ConfigureAwait(false);
        // On error nothing is saved by this method; changes already made to tracked entities stay
        // pending in the context.
        if (byProcess.IsError) return byProcess.Errors;

        // One timestamp for the whole run, so lines allocated together share LastAllocationUtc.
        var now = DateTime.UtcNow;
        foreach (var (process, lineIds) in byProcess.Value)
        {
            foreach (var lineId in lineIds)
            {
                var line = open[lineId];
                switch (process)
                {
                    // Passthrough needs no stock: the timestamp alone marks the line allocated,
                    // with no location.
                    case AllocationPassthroughProcess:
                        line.LastAllocationUtc = now;
                        result.PassthroughAllocationCount++;
                        break;
                    case AllocationHomeProcess:
                        // One lookup per home line; a missing item and an item without a home
                        // location both give null.
                        var homeLocationId = await _db.ItemMasters.Where(i => i.Id == line.ItemMasterId)
                            .Select(i => i.HomeLocationId).FirstOrDefaultAsync().ConfigureAwait(false);
                        if (homeLocationId is null)
                        {
                            // The line stays open and can be allocated by a later run.
                            result.UnknownHomeAllocationCount++;
                            break;
                        }

                        line.PickLocationId = homeLocationId;
                        line.LastAllocationUtc = now;
                        result.SuccessfulHomeAllocationCount++;
                        break;
                    default:
                        // Every other process type is handled as an inventory process, reading
                        // stock for the facility recorded for the line.
                        var available = await GetAvailableInventoriesForUnivAndRnp(line, lineInfoMap[lineId].FacilityId, process).ConfigureAwait(false);
                        if (available.Count == 0)
                        {
                            // Nothing to allocate: the line stays open.
                            result.UnknownInventoryAllocationCount++;
                            break;
                        }

                        // A line split over several locations still counts as one successful
                        // allocation; the added lines are counted in SplitLineCount.
                        AllocateFromInventory(line, available, now, result);
                        result.SuccessfulInventoryAllocationCount++;
                        // Saved line by line: the reservation query of the next line reads this one.
                        await _db.SaveChangesAsync().ConfigureAwait(false);
                        break;
                }
            }
        }

        // Persists passthrough and home allocations, released tickets and any clearing done before
        // this call.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Takes stock location by location in the order given. Example: a line of 5 with 3 available gives the
    /// line 3 at that location and a new unallocated line of 2.
    /// </summary>
    private void AllocateFromInventory(PickTicketLine line, List<AvailableInventory> available, DateTime now, AllocationResult result)
    {
        // Example: a line of 10 with stock [4, 3] keeps 4 at the first location with 6 remaining;
        // when the first location holds 10 or more, remaining is 0 and no line is added.
        var remaining = line.Quantity - Math.Min(line.Quantity, available[0].Quantity);
        line.Quantity -= remaining;
        line.PickLocationId = available[0].LocationId;
        line.LastAllocationUtc = now;

        // Runs against the database, so only saved lines count: the caller's save after each line
        // keeps a later split on the same ticket from reusing a number, and lines added in this
        // loop take numbers from the local counter.
        var nextLineNumber = _db.PickTicketLines.Where(l => l.PickTicketId == line.PickTicketId).Max(l => l.LineNumber) + 1;
        // The appended null stands for no more stock and takes whatever remains as an unallocated
        // line: with [4, 3] and 6 remaining, the second location gets a line of 3 and the null a
        // line of 3 with no location or timestamp.
        foreach (var inv in available.Skip(1).Append(null))
        {
            // Stops as soon as the quantity is covered, so unused locations and the null entry add
            // nothing.
            if (remaining <= 0) break;
            var quantity = inv is null ? remaining : Math.Min(remaining, inv.Quantity);
            // The new line copies the original's order line, item and display fields; picks and
            // PickActive are not carried over.
            _db.PickTicketLines.Add(new PickTicketLine
            {
                PickTicketId = line.PickTicketId,
                OrderLineId = line.OrderLineId,
                ItemMasterId = line.ItemMasterId,
                LineNumber = nextLineNumber++,
                Quantity = quantity,
                Notes = line.Notes,
                BgColor = line.BgColor,
                FgColor = line.FgColor,
                PickLocationId = inv?.LocationId,
                LastAllocationUtc = inv is null ? null : now,
                OriginatingItemBomVersionId = line.OriginatingItemBomVersionId,
                IsBundleComponent = line.IsBundleComponent,
                UpdatedBy = line.UpdatedBy,
                UpdatedDateTime = now,
                CreatedDateTime = now,
            });
            remaining -= quantity;
            // Counts each added line, the unallocated remainder included.
            result.SplitLineCount++;
        }
    }

    /// <summary>
    /// The model holds no default allocation process per order type, so lines without a process on their
    /// pick ticket or order process get none (each order type maps to null).
    /// </summary>
    private Task<Dictionary<OrderType, AllocationProcess?>> LoadDefaultAllocationProcessesAsync(IEnumerable<OrderType> orderTypes) =>
        Task.FromResult(orderTypes.Distinct().ToDictionary(t => t, _ => (AllocationProcess?)null));

    /// <summary>Stock of the item at the facility in locations the process allows, in its zone rules.</summary>
    private IQueryable<Inventory> InventoryBaseQuery(AllocationInventoryProcess process, int itemMasterId, Guid facilityId)
    {
        // Each flag set on the process maps to a LocationType through the table below, e.g. Hold
        // and Ship set give [Hold, Ship]; built as a list so Contains translates to SQL.
        var excludedTypes = LocationTypeExclusions
            .Where(x => process.InventoryLocationTypeExclusions.HasFlag(x.Flag))
            .Select(x => x.Type).ToList();
        // Zones are resolved in memory from the process's zone preferences before the query is
        // built.
        var requiredZones = ZoneIds(process, ZoneInclusionMode.Required);
        var excludedZones = ZoneIds(process, ZoneInclusionMode.Excluded);

        // Location and Lot are included so callers get them loaded with each row; stock must be
        // positive and sit in a location of the facility.
        var query = _db.Inventories
            .Include(i => i.Location)
            .Include(i => i.Lot)
            .Where(i => i.ItemMasterId == itemMasterId
                        && i.Quantity > 0
                        && i.Location != null
                        && i.Location.FacilityId == facilityId
                        && !excludedTypes.Contains(i.Location.LocType));
        // With required zones, locations without a zone are left out.
        if (requiredZones.Count > 0)
            query = query.Where(i => i.Location!.ZoneId != null && requiredZones.Contains(i.Location.ZoneId.Value));
        // Excluded zones drop only locations in them; locations without a zone stay in.
        if (excludedZones.Count > 0)
            query = query.Where(i => i.Location!.ZoneId == null || !excludedZones.Contains(i.Location.ZoneId.Value));
        // Nothing runs until the caller enumerates the query, so ordering added later is part of
        // the same SQL.
        return query;
    }

    /// <summary>
    /// No ordering is applied here; rows come back in whatever order the database returns.
    /// </summary>
    private IQueryable<Inventory> AvailableInventoriesBaseQuery(AllocationInventoryAutoProcess process, int itemMasterId, Guid facilityId) =>
        InventoryBaseQuery(process, itemMasterId, facilityId);

    /// <summary>Ordered by the process's inventory depletion sorts (by sequence), pick-last locations last.</summary>
    private IQueryable<Inventory> ManuallyPrioritizedAvailableInventoriesBaseQuery(AllocationInventoryManualProcess process, int itemMasterId, Guid facilityId)
    {
        IOrderedQueryable<Inventory> ordered = InventoryBaseQuery(process, itemMasterId, facilityId).OrderBy(i => i.Location!.PickLast);
        // Sorts apply in Sequence order as tie-breakers after PickLast, e.g. expiration ascending
        // (sequence 1) then quantity descending (sequence 2) orders each PickLast group by expiry,
        // then largest stock first.
        foreach (var sort in process.InventoryDepletionSorts.OrderBy(s => s.Sequence))
        {
            var desc = sort.Direction == SortDirection.Descending;
            // Any field not listed sorts by the location's PickSequence.
            ordered = sort.Field switch
            {
                AllocationManualInventorySortField.Quantity => desc ? ordered.ThenByDescending(i => i.Quantity) : ordered.ThenBy(i => i.Quantity),
                AllocationManualInventorySortField.AllocationSequence => desc ? ordered.ThenByDescending(i => i.Location!.AllocationSequence) : ordered.ThenBy(i => i.Location!.AllocationSequence),
                AllocationManualInventorySortField.CreatedDate => desc ? ordered.ThenByDescending(i => i.CreateDateTime) : ordered.ThenBy(i => i.CreateDateTime),
                AllocationManualInventorySortField.LotExpirationDate => desc ? ordered.ThenByDescending(i => i.Lot!.ExpirationDate) : ordered.ThenBy(i => i.Lot!.ExpirationDate),
                _ => desc ? ordered.ThenByDescending(i => i.Location!.PickSequence) : ordered.ThenBy(i => i.Location!.PickSequence),
            };
        }

        return ordered;
    }

    /// <summary>
    /// Collects zone ids from every preference of the mode whose category is set, merged across
    /// categories; a zone listed twice appears once.
    /// </summary>
    private static List<int> ZoneIds(AllocationProcess process, ZoneInclusionMode mode) =>
        process.ZonePreferences.Where(z => z.Mode == mode && z.ZoneCategory != null)
            .SelectMany(z => z.ZoneCategory.Zones).Select(z => z.Id).Distinct().ToList();

    /// <summary>
    /// Pairs each exclusion flag with the LocationType it removes; a location type absent here can
    /// never be excluded by a process.
    /// </summary>
    private static readonly (InventoryLocationTypeExclusions Flag, LocationType Type)[] LocationTypeExclusions =
    [
        (InventoryLocationTypeExclusions.Hold, LocationType.Hold),
        (InventoryLocationTypeExclusions.Reserve, LocationType.Reserve),
        (InventoryLocationTypeExclusions.Replenish, LocationType.Replenish),
        (InventoryLocationTypeExclusions.BackStock, LocationType.BackStock),
        (InventoryLocationTypeExclusions.Receive, LocationType.Receive),
        (InventoryLocationTypeExclusions.Pick, LocationType.Pick),
        (InventoryLocationTypeExclusions.Ship, LocationType.Ship),
    ];
}
