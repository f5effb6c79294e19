/*
 * Resolves a scanned item code within a batch to one open consolidation and returns that
 * consolidation's lines as pack-station rows. The scan is first matched against item numbers and
 * aliases on consolidation lines to choose a single consolidation id. That consolidation is then
 * loaded with its items, aliases, metadata and packs. Print-job and shipping-package totals are
 * gathered from its order fulfillments, and the same totals are copied onto every returned row.
 */
using Microsoft.EntityFrameworkCore;
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.PackOne.Models;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.PackOne;

public partial class PackOneService : IPackOneService
{
    /// <summary>
    /// Returns a validation error for a blank scan and a not-found error when nothing matches;
    /// otherwise returns one row per fulfillable line, which may be an empty list.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<PackOneOrderLine>>> PackoutScanAsync(Guid batchId, string data)
    {
        if (string.IsNullOrWhiteSpace(data))
            return Error.Validation("General.Validation", "Scanned data can't be blank.");

        // Both sides of the comparison below are upper-cased, so the match ignores case; for
        // example " abc-1 " becomes "ABC-1" and matches item number "Abc-1".
        var scanData = data.Trim().ToUpper();

        // Ordering by a bool puts false before true, so a consolidation whose matching line is not
        // yet Packed wins over one whose matching line is already Packed.
        Guid matchedConsolidationId = await _db.FulfillableConsolidationLines
            .AsNoTracking()
            .Where(x =>
                x.PickTicketLine.PickTicket.BatchId == batchId &&
                x.Consolidation.Status != PickTicketConsolidationStatus.Completed &&
                (x.ItemMaster.ItemNumber.ToUpper() == scanData ||
                 x.ItemMaster.ItemAliases.Any(ia => ia.Value.ToUpper() == scanData)))
            .OrderBy(x => x.PackStatus == PackStatus.Packed)
            // Tie-break by ConsolidationId so we always pick the same one across runs.
            .ThenBy(x => x.ConsolidationId)
            .Select(x => x.ConsolidationId)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        // FirstOrDefaultAsync on a Guid projection yields Guid.Empty when no line matched, which
        // is why that value means not found.
        if (matchedConsolidationId == Guid.Empty)
            return Error.NotFound("General.NotFound", "No matching consolidation found.");

        // Each Include of Lines starts a separate path, so every branch under Lines has to restate
        // it; AsSplitQuery loads the collections in separate SQL queries instead of one wide join.
        var consolidation = await _db.FulfillableConsolidations
            .AsNoTracking()
            .Include(x => x.Lines)
            .ThenInclude(x => x.ItemMaster)
            .ThenInclude(x => x.ItemAliases)
            .Include(x => x.Lines)
            .ThenInclude(x => x.ItemMaster)
            .ThenInclude(x => x.ItemMetadataList)
            .Include(x => x.Lines)
            // Packs live on the concrete FulfillableConsolidationLine, so the include goes through a cast.
            .ThenInclude(l => ((FulfillableConsolidationLine)l).Packs)
            .AsSplitQuery()
            .FirstOrDefaultAsync(x => x.Id == matchedConsolidationId)
            .ConfigureAwait(false);

        if (consolidation is null)
            return Error.NotFound("General.NotFound", "Could not find consolidation.");

        // Lines is typed as the base line, and only FulfillableConsolidationLine carries Packs and
        // the fields used below, so other line types are left out.
        var fcLines = consolidation.Lines.OfType<FulfillableConsolidationLine>().ToList();

        if (fcLines.Count == 0)
            return Array.Empty<PackOneOrderLine>();

        // Compute the print-job / shipping-package aggregation server-side, where we
        // can see all PrintJobs and ShippingPackages regardless of whether
        // labels have been printed or packs already dimmed.
        var aggregations = await _db.OrderFulfillments
            .AsNoTracking()
            .Where(of => of.FulfillableConsolidationId == matchedConsolidationId)
            .Select(of => new
            {
                of.ShipmentDetailsId,
                PrintJobs = of.Documents.Sum(d => d.PrintJobs.Count(pj => _db.PrintMessages.Any(pm => pm.SourcePrintJobId == pj.Id)))
                    + of.ShippingPackages.Sum(sp => sp.Documents.Sum(d => d.PrintJobs.Count(pj => _db.PrintMessages.Any(pm => pm.SourcePrintJobId == pj.Id)))),
                ShippingPackages = of.ShippingPackages.Count
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // Totals cover every fulfillment of the consolidation; for example, fulfillments with 3
        // and 1 counted print jobs give 4. Only print jobs referenced by at least one PrintMessage
        // are counted.
        int agrPrintJobCount = aggregations.Sum(a => a.PrintJobs);
        int agrShippingPackageCount = aggregations.Sum(a => a.ShippingPackages);
        // Taken from whichever fulfillment row comes back first; null when the consolidation has
        // no fulfillments.
        Guid? agrShipmentDetailsId = aggregations.Select(a => a.ShipmentDetailsId).FirstOrDefault();

        var units = new List<PackOneOrderLine>();

        foreach (var line in fcLines)
        {
            // Sum over an empty Packs collection is 0, so an unpacked line reports PackedQuantity
            // 0.
            var packedQuantity = line.Packs.Sum(p => p.Quantity);

            // Id and ConsolidationLineId both hold the line id, and the print-job, package and
            // shipment-details values are consolidation-wide, not per line.
            units.Add(new PackOneOrderLine
            {
                Id = line.Id,
                ConsolidationLineId = line.Id,
                ConsolidationId = consolidation.Id,
                OrderNumber = consolidation.PickTicketConsolidationNumber,
                LineNumber = line.LineNumber,
                Quantity = line.Quantity,
                PackedQuantity = packedQuantity,
                OrderLineNotes = line.Notes,
                ItemId = line.ItemMasterId,
                ItemNumber = line.ItemMaster.ItemNumber ?? string.Empty,
                ItemDescription = line.ItemMaster.ItemDescription ?? string.Empty,
                ItemImageUrl = line.ItemMaster.ImageUrl ?? string.Empty,
                ItemRequiresLot = line.ItemMaster.RequireLotNumber,
                ItemRequiresSerial = line.ItemMaster.RequireSerialNumber,
                ShipmentDetailsId = agrShipmentDetailsId,
                PrintJobCount = agrPrintJobCount,
                ShippingPackageCount = agrShippingPackageCount,
                Status = (int)line.PackStatus,
                ItemAliases = line.ItemMaster.ItemAliases
                    .Select(ia => new FlatItemAlias
                    {
                        Id = ia.Id,
                        ItemMasterId = line.ItemMasterId,
                        Value = ia.Value,
                    })
                    .ToList(),
            });
        }

        return units;
    }
}
