/*
 * Marks a whole order graph, or one of its subtrees, for deletion on the given context and leaves
 * the save to the caller. RemoveOrdersAsync works down from the orders: fulfillments with their
 * packages, then consolidation lines, then pick tickets through RemovePickTicketsAsync and
 * RemovePickTicketLinesAsync, then consolidations, work order links, order lines and tags, and the
 * orders last. Each step resolves its ids with its own query and loads the rows tracked. The
 * public methods can also be called on their own for one subtree. With an empty id collection
 * every query still runs and matches no rows.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Services.Orders;

/// <summary>
/// Marks for deletion (without saving) an order, pick ticket, fulfillment or order line together
/// with the rows that point at it and don't go by a cascade in the database: picks, shorts,
/// consolidation lines and packs, package items and documents. The rows are loaded tracked, so one
/// SaveChanges deletes them children first; references that may stay (LPN activity, routing plan
/// entries) are cleared instead.
/// </summary>
internal static class OrderGraphRemoval
{
    /// <summary>
    /// Fulfillments go first. Their packages, packs, package items and documents are all found
    /// through these fulfillment ids, which are read before anything is marked.
    /// </summary>
    public static async Task RemoveOrdersAsync(ManagerContext db, IReadOnlyCollection<Guid> orderIds)
    {
        var fulfillmentIds = await db.OrderFulfillments
            .Where(f => orderIds.Contains(f.OrderId))
            .Select(f => f.Id)
            .ToListAsync()
            .ConfigureAwait(false);
        await RemoveFulfillmentsAsync(db, fulfillmentIds).ConfigureAwait(false);

        // Marks every consolidation line on these orders' consolidations, reaching the order
        // through the Consolidation navigation. Lines that no pick ticket line of these orders
        // leads to are marked as well.
        await RemoveConsolidationLinesAsync(db, l => orderIds.Contains(l.Consolidation.OrderId)).ConfigureAwait(false);

        var ticketIds = await db.PickTickets
            .Where(pt => orderIds.Contains(pt.OrderId))
            .Select(pt => pt.Id)
            .ToListAsync()
            .ConfigureAwait(false);
        // ticketIds is reused below, so tickets that are already marked for deletion are left out
        // when links are cleared.
        await RemovePickTicketsAsync(db, ticketIds).ConfigureAwait(false);

        // Tickets of other orders can't sit on these orders' consolidations, but their link is
        // cleared all the same before the consolidations go.
        var consolidations = await db.PickTicketConsolidations
            .Where(c => orderIds.Contains(c.OrderId))
            .ToListAsync()
            .ConfigureAwait(false);
        var consolidationIds = consolidations.Select(c => c.Id).ToList();
        var attached = await db.PickTickets
            .Where(pt => pt.PickTicketConsolidationId != null && consolidationIds.Contains(pt.PickTicketConsolidationId.Value) && !ticketIds.Contains(pt.Id))
            .ToListAsync()
            .ConfigureAwait(false);
        // Clearing the foreign key lets the consolidations go while the other tickets stay.
        attached.ForEach(pt => pt.PickTicketConsolidationId = null);
        db.PickTicketConsolidations.RemoveRange(consolidations);

        // A sales order line that spawned one of these work orders loses its link.
        db.ItemOrderLineWorkOrderLinks.RemoveRange(await db.ItemOrderLineWorkOrderLinks
            .Where(l => orderIds.Contains(l.WorkOrderId) || orderIds.Contains(l.ItemOrderLine.OrderId))
            .ToListAsync()
            .ConfigureAwait(false));

        // Order lines come after pick tickets and consolidations, whose rows have already been
        // marked above.
        var lineIds = await db.OrderLines
            .Where(l => orderIds.Contains(l.OrderId))
            .Select(l => l.Id)
            .ToListAsync()
            .ConfigureAwait(false);
        await RemoveOrderLinesAsync(db, lineIds).ConfigureAwait(false);

        db.OrderTags.RemoveRange(await db.OrderTags.Where(t => orderIds.Contains(t.OrderId)).ToListAsync().ConfigureAwait(false));
        // Orders go last, once every row found above that points at them has been marked.
        db.Orders.RemoveRange(await db.Orders.Where(o => orderIds.Contains(o.Id)).ToListAsync().ConfigureAwait(false));
    }

    /// <summary>
    /// Performed shorts are matched through their short's order line and marked before the shorts
    /// themselves, and both before the lines. Ids that match nothing are simply skipped.
    /// </summary>
    public static async Task RemoveOrderLinesAsync(ManagerContext db, IReadOnlyCollection<Guid> orderLineIds)
    {
        db.PickTicketLineShortsPerformed.RemoveRange(await db.PickTicketLineShortsPerformed
            .Where(s => orderLineIds.Contains(s.Short.OrderLineId))
            .ToListAsync()
            .ConfigureAwait(false));
        db.PickTicketLineShorts.RemoveRange(await db.PickTicketLineShorts
            .Where(s => orderLineIds.Contains(s.OrderLineId))
            .ToListAsync()
            .ConfigureAwait(false));
        db.OrderLines.RemoveRange(await db.OrderLines
            .Where(l => orderLineIds.Contains(l.Id))
            .ToListAsync()
            .ConfigureAwait(false));
    }

    /// <summary>
    /// Pick ticket lines and everything under them go first, then the tickets' tags, then the
    /// tickets.
    /// </summary>
    public static async Task RemovePickTicketsAsync(ManagerContext db, IReadOnlyCollection<Guid> pickTicketIds)
    {
        await RemovePickTicketLinesAsync(db, ptl => pickTicketIds.Contains(ptl.PickTicketId)).ConfigureAwait(false);

        var entries = await db.FulfillmentRoutingPlanEntries
            .Where(e => e.PickTicketId != null && pickTicketIds.Contains(e.PickTicketId.Value))
            .ToListAsync()
            .ConfigureAwait(false);
        // Routing plan entries stay and only lose their pick ticket, so a plan outlives the
        // deleted ticket.
        entries.ForEach(e => e.PickTicketId = null);

        db.PickTicketTags.RemoveRange(await db.PickTicketTags.Where(t => pickTicketIds.Contains(t.PickTicketId)).ToListAsync().ConfigureAwait(false));
        db.PickTickets.RemoveRange(await db.PickTickets.Where(pt => pickTicketIds.Contains(pt.Id)).ToListAsync().ConfigureAwait(false));
    }

    public static async Task RemovePickTicketLinesAsync(ManagerContext db, Expression<Func<PickTicketLine, bool>> predicate)
    {
        // The lines are loaded once and reused both for the child queries' ids and for the removal
        // at the end.
        var lines = await db.PickTicketLines.Where(predicate).ToListAsync().ConfigureAwait(false);
        var lineIds = lines.Select(l => l.Id).ToList();

        // Consolidation lines built from these pick ticket lines go with them, together with their
        // packs and package items.
        await RemoveConsolidationLinesAsync(db, l => lineIds.Contains(l.PickTicketLineId)).ConfigureAwait(false);

        db.PickTicketConsolidationLineShorts.RemoveRange(await db.PickTicketConsolidationLineShorts
            .Where(s => lineIds.Contains(s.PickTicketLineId))
            .ToListAsync()
            .ConfigureAwait(false));

        var shortsPerformed = await db.PickTicketLineShortsPerformed
            .Where(s => s.PickTicketLineId != null && lineIds.Contains(s.PickTicketLineId.Value))
            .ToListAsync()
            .ConfigureAwait(false);
        // Performed shorts that point at these lines keep their rows with the line link cleared.
        // The ones tied to deleted order lines are removed in RemoveOrderLinesAsync instead.
        shortsPerformed.ForEach(s => s.PickTicketLineId = null);

        var activities = await db.LpnActivities
            .Where(a => a.PickTicketLineId != null && lineIds.Contains(a.PickTicketLineId.Value))
            .ToListAsync()
            .ConfigureAwait(false);
        // LPN activity history is kept and only loses its pick ticket line.
        activities.ForEach(a => a.PickTicketLineId = null);

        db.Picks.RemoveRange(await db.Picks.Where(p => lineIds.Contains(p.PickTicketLineId)).ToListAsync().ConfigureAwait(false));
        db.PickTicketLines.RemoveRange(lines);
    }

    public static async Task RemoveFulfillmentsAsync(ManagerContext db, IReadOnlyCollection<Guid> fulfillmentIds)
    {
        // Packages are loaded once. Their ids drive the pack, item and document queries, and the
        // same list is removed at the end.
        var packages = await db.ShippingPackages
            .Where(p => fulfillmentIds.Contains(p.OrderFulfillmentId))
            .ToListAsync()
            .ConfigureAwait(false);
        var packageIds = packages.Select(p => p.Id).ToList();

        db.Packs.RemoveRange(await db.Packs
            .Where(p => p.ShippingPackageId != null && packageIds.Contains(p.ShippingPackageId.Value))
            .ToListAsync()
            .ConfigureAwait(false));
        db.ShippingPackageItems.RemoveRange(await db.ShippingPackageItems
            .Where(i => packageIds.Contains(i.ShippingPackageId))
            .ToListAsync()
            .ConfigureAwait(false));
        // A document goes when it belongs to one of the fulfillments or to one of their packages.
        db.Documents.RemoveRange(await db.Documents
            .Where(d => (d.OrderFulfillmentId != null && fulfillmentIds.Contains(d.OrderFulfillmentId.Value))
                        || (d.ShippingPackageId != null && packageIds.Contains(d.ShippingPackageId.Value)))
            .ToListAsync()
            .ConfigureAwait(false));
        db.ShippingPackages.RemoveRange(packages);
        db.OrderFulfillments.RemoveRange(await db.OrderFulfillments
            .Where(f => fulfillmentIds.Contains(f.Id))
            .ToListAsync()
            .ConfigureAwait(false));
    }

    private static async Task RemoveConsolidationLinesAsync(ManagerContext db, Expression<Func<PickTicketConsolidationLine, bool>> predicate)
    {
        // The predicate is an expression, so it is translated into the database query rather than
        // run in memory.
        var lines = await db.PickTicketConsolidationLines.Where(predicate).ToListAsync().ConfigureAwait(false);
        var lineIds = lines.Select(l => l.Id).ToList();

        db.Packs.RemoveRange(await db.Packs
            .Where(p => lineIds.Contains(p.FulfillableConsolidationLineId))
            .ToListAsync()
            .ConfigureAwait(false));
        db.ShippingPackageItems.RemoveRange(await db.ShippingPackageItems
            .Where(i => lineIds.Contains(i.FulfillableConsolidationLineId))
            .ToListAsync()
            .ConfigureAwait(false));

        var activities = await db.LpnActivities
            .Where(a => a.PickTicketConsolidationLineId != null && lineIds.Contains(a.PickTicketConsolidationLineId.Value))
            .ToListAsync()
            .ConfigureAwait(false);
        // LPN activity keeps its row with the consolidation line cleared, as in
        // RemovePickTicketLinesAsync.
        activities.ForEach(a => a.PickTicketConsolidationLineId = null);

        db.PickTicketConsolidationLines.RemoveRange(lines);
    }
}
