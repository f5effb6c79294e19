/*
 * Builds the pack-one orders for a pick batch in three database reads. The first finds the
 * distinct fulfillable, non-cancelled consolidations that the batch's pick tickets point to. The
 * second loads those consolidations untracked, with their order, pick tickets, lines and line
 * details, as a split query. The third projects each consolidation's ship method, shipment details
 * id and print-job count into a dictionary keyed by id. BuildPackOneOrders then merges each loaded
 * consolidation with its entry, and the results are sorted.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Packing;
using CYNOTIA.Mgr.Services.Packing.Models;

namespace CYNOTIA.Mgr.Services.PackOne;

public partial class PackOneService : IPackOneService
{
    /// <summary>
    /// The shipment details id comes from the first fulfillment that has one, with non-complete
    /// fulfillments first because false sorts before true, then by lowest FulfillmentNumber. A
    /// print job counts once if any print message has it as its source, whether it hangs off a
    /// fulfillment document or a shipping package document.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<PackOneOrder>>> GetPackOneConsolidationsByBatchIdAsync(Guid batchId)
    {
        // 1. Discover which consolidations belong to this batch from its pick tickets.
        var consolidationIds = await _db.PickTickets.AsNoTracking()
            .Where(pt => pt.BatchId == batchId
                      && pt.PickTicketConsolidationId != null
                      && pt.PickTicketConsolidation!.Type == PickTicketConsolidationType.Fulfillable
                      && pt.PickTicketConsolidation!.Status != PickTicketConsolidationStatus.Cancelled)
            .Select(pt => pt.PickTicketConsolidationId!.Value)
            .Distinct()
            .ToListAsync()
            .ConfigureAwait(false);

        // Returns early when the batch has no matching pick tickets, so the two heavier queries
        // never run.
        if (consolidationIds.Count == 0)
            return Error.NotFound("General.NotFound", "No consolidations found in batch.");

        // 2. Load the consolidations with their order, pick tickets, items, carts, packs and shorts.
        var consolidations = await _db.FulfillableConsolidations
            .AsNoTracking()
            .Include(c => c.Order)
            .Include(c => c.PickTickets).ThenInclude(pt => pt.PickTicketLines)
            .Include(c => c.Lines).ThenInclude(l => l.ItemMaster).ThenInclude(im => im.ItemAliases)
            .Include(c => c.Lines).ThenInclude(l => l.ItemMaster).ThenInclude(im => im.ItemMetadataList)
            .Include(c => c.Lines).ThenInclude(l => l.CurrentCart)
            .Include(c => c.Lines).ThenInclude(l => ((FulfillableConsolidationLine)l).Packs)
            .Include(c => c.Lines).ThenInclude(l => l.Short)
            .Where(c => consolidationIds.Contains(c.Id))
            .AsSplitQuery()
            .ToListAsync()
            .ConfigureAwait(false);

        // Ids were found, but no consolidation rows loaded for them, so this case gets its own
        // error message.
        if (consolidations.Count == 0)
            return Error.NotFound("General.NotFound", "No consolidations found.");

        // 3. Per-consolidation shipment detail: ship method from Order.ShipmentDetails, shipment
        //    details id from the consolidation's OrderFulfillments and the number of print jobs
        //    that produced a print message.
        var byId = await _db.FulfillableConsolidations.AsNoTracking()
            .Where(c => consolidationIds.Contains(c.Id))
            .Select(c => new
            {
                c.Id,
                ShipMethod = c.Order is FulfillableOrder && ((FulfillableOrder)c.Order).ShipmentDetails != null
                    ? ((FulfillableOrder)c.Order).ShipmentDetails.ShipMethod
                    : null,
                ShipmentDetailsId = c.OrderFulfillments
                    .Where(of => of.ShipmentDetailsId != null)
                    .OrderBy(of => of.Status == OrderFulfillmentStatus.Complete)
                    .ThenBy(of => of.FulfillmentNumber)
                    .Select(of => of.ShipmentDetailsId)
                    .FirstOrDefault(),
                PrintJobCount = c.OrderFulfillments.Sum(of =>
                    of.Documents.Sum(d => d.PrintJobs.Count(pj =>
                        _db.PrintMessages.Any(pm => pm.SourcePrintJobId == pj.Id))) +
                    of.ShippingPackages.Sum(sp => sp.Documents.Sum(d => d.PrintJobs.Count(pj =>
                        _db.PrintMessages.Any(pm => pm.SourcePrintJobId == pj.Id)))))
            })
            .ToDictionaryAsync(x => x.Id)
            .ConfigureAwait(false);

        // The result is flattened across all consolidations, since one consolidation can produce
        // several pack-one orders.
        var result = new List<PackOneOrder>();
        foreach (var c in consolidations)
        {
            // The return value is ignored. A missing entry leaves meta null, which gives a null
            // ship method, a null shipment details id and a print-job count of 0.
            byId.TryGetValue(c.Id, out var meta);
            result.AddRange(BuildPackOneOrders(c, meta?.ShipMethod, meta?.ShipmentDetailsId, meta?.PrintJobCount ?? 0));
        }

        // Sorting by ItemNumber, then ConsolidationId, gives a repeatable order when several orders share
        // an item code, such as two consolidations both packing the same item.
        result = result.OrderBy(o => o.ItemNumber).ThenBy(o => o.ConsolidationId).ToList();
        // The list converts implicitly to the ErrorOr success value.
        return result;
    }
}
