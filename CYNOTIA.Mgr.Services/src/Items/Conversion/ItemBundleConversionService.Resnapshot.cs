/*
 * Rebinds an item's lines on open orders to bundle fulfilment with a given BOM version and reports
 * what that touches. Line ids are read first, untracked and in order and line order. They are then
 * loaded in chunks of _orderLineChunkSize with their order, short and pick-ticket graph, and each
 * chunk is saved on its own unless this is a dry run. Lines that FindResnapshotBlocker names are
 * listed as skipped, and lines already on the bundle and version are left alone. Every other line
 * counts toward the totals and adds its pick tickets, once each, to the rebuild list.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Items.Conversion.Models;

namespace CYNOTIA.Mgr.Services.Items.Conversion;

public partial class ItemBundleConversionService
{
    /// <summary>
    /// Points the item's lines on orders that are not complete at the bundle and BOM version. A
    /// line with pick, short or pack activity is skipped with its reason; a dry run only counts.
    /// </summary>
    private async Task<BundleOrderLineResnapshotResult> ResnapshotOrderLinesAsync(
        int itemMasterId,
        string itemNumber,
        Guid? bomVersionId,
        string updatedBy,
        bool dryRun,
        CancellationToken cancellationToken)
    {
        var result = new BundleOrderLineResnapshotResult { DryRun = dryRun };

        // An order is treated as open only when its status is not Complete and CompletedUtc is
        // unset; either marker alone excludes it.
        var lineIds = await _dbContext.ItemOrderLines
            .AsNoTracking()
            .Where(l => l.ItemMasterId == itemMasterId && l.Order.Status != OrderStatus.Complete && l.Order.CompletedUtc == null)
            .OrderBy(l => l.OrderId)
            .ThenBy(l => l.LineNumber)
            .Select(l => l.Id)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        var changedOrders = new HashSet<Guid>();
        var pickTickets = new HashSet<Guid>();
        // Chunking bounds how many lines and included rows are tracked per round trip. Because
        // each chunk is saved separately, a failure partway through comes after the earlier
        // chunks' saves have already run.
        foreach (var chunk in lineIds.Chunk(_orderLineChunkSize))
        {
            var lines = await _dbContext.ItemOrderLines
                .Include(l => l.Order)
                .Include(l => l.Short).ThenInclude(s => s!.ShortsPerformed)
                .Include(l => l.PickTicketLines).ThenInclude(p => p.PickTicket)
                .Include(l => l.PickTicketLines).ThenInclude(p => p.Picks)
                .Include(l => l.PickTicketLines).ThenInclude(p => p.ConsolidationLines)
                .AsSplitQuery()
                .Where(l => chunk.Contains(l.Id))
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            var now = DateTime.UtcNow;
            foreach (var line in lines)
            {
                // A blocked line is reported even if it already matches, and it is never changed.
                var blocker = FindResnapshotBlocker(line);
                if (blocker != null)
                {
                    result.SkippedOrderLines.Add(new BundleResnapshotSkippedOrderLine
                    {
                        OrderNumber = line.Order.OrderNumber,
                        LineNumber = line.LineNumber,
                        ItemNumber = itemNumber,
                        Reason = blocker
                    });
                    continue;
                }

                // A line already on Bundle with the same version id, where a null id matches a
                // null id, needs no update and triggers no pick-ticket rebuild.
                if (line.FulfillmentTypeSnapshot == FulfillmentType.Bundle && line.SourceItemBomVersionId == bomVersionId)
                {
                    continue;
                }

                // Counting happens in a dry run too, so a dry run reports the same totals a real
                // run would.
                result.OrderLinesUpdated++;
                changedOrders.Add(line.OrderId);
                foreach (var pickTicketLine in line.PickTicketLines)
                {
                    // The pickTickets set lists each ticket once across all chunks, even when
                    // several lines share it.
                    if (pickTicketLine.PickTicket is { } ticket && pickTickets.Add(ticket.Id))
                    {
                        result.PickTicketsToRebuild.Add(new BundleResnapshotPickTicket
                        {
                            PickTicketId = ticket.Id,
                            OrderId = line.OrderId,
                            PickTicketNumber = ticket.PickTicketNumber,
                            OrderNumber = line.Order.OrderNumber
                        });
                    }
                }

                if (!dryRun)
                {
                    line.FulfillmentTypeSnapshot = FulfillmentType.Bundle;
                    line.SourceItemBomVersionId = bomVersionId;
                    line.UpdatedBy = updatedBy;
                    line.UpdatedDateTime = now;
                }
            }

            if (!dryRun)
            {
                await _dbContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        // Counts distinct orders with at least one updated line; for example, three lines on two
        // orders give 2.
        result.OrdersUpdated = changedOrders.Count;
        return result;
    }
}
