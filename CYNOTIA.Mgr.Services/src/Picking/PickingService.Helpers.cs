namespace CYNOTIA.Mgr.Services.Picking;

#region Using

using System.Runtime.CompilerServices;
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;

#endregion

public partial class PickingService : IPickingService
{
    #region Private Methods

    /// <summary>
    ///     Builds the scan-unit list using two queries instead of a
    ///     correlated sub-query: one for standalone ticket ids (null
    ///     BatchId), one for the distinct batch ids. This keeps the
    ///     outer row count small and avoids the cartesian explosion that
    ///     GroupJoin + correlated sub-query causes for large ticket sets.
    /// </summary>
    private async Task<List<PickTicketListItem>> BuildPickCartIdentityAsync(
        List<Guid> matchedIds,
        Guid facilityId,
        int deviceId)
    {
        // Ids with no matching ticket drop out here. The facility check is applied only in the
        // second query, so matched tickets from other facilities are excluded there.
        var idRows = await _db
            .PickTickets
            .AsNoTracking()
            .Where(pt => matchedIds.Contains(pt.Id))
            .Select(pt => new { pt.Id, pt.BatchId })
            .ToListAsync()
            .ConfigureAwait(false);

        var standaloneIds = idRows
            .Where(m => !m.BatchId.HasValue)
            .Select(m => m.Id)
            .ToList();

        // Distinct so each batch id goes into the second query once, even when several matched
        // tickets share a batch.
        var batchIds = idRows
            .Where(m => m.BatchId.HasValue)
            .Select(m => m.BatchId!.Value)
            .Distinct()
            .ToList();

        // Fetch just the navigation properties needed to build scan units,
        // scoped to the matched ticket ids and their batch ids.
        var pickTicketsRaw = await _db
            .PickTickets
            .AsNoTracking()
            .Include(pt => pt.Order)
            .Include(pt => pt.PickingProcess)
            .Include(pt => pt.Batch)
            .Include(pt => pt.CartType)
            .Include(pt => pt.PickTicketLines)
            .AsSplitQuery()
            .Where(pt =>
                pt.FacilityId != null
                && pt.FacilityId == facilityId
                && (standaloneIds.Contains(pt.Id)
                    || (pt.BatchId != null && batchIds.Contains(pt.BatchId.Value))))
            .ToListAsync()
            .ConfigureAwait(false);

        // Standalone units come first in the list, followed by one unit per batch.
        var units = pickTicketsRaw
            .Where(pt => !pt.BatchId.HasValue)
            .Select(BuildStandaloneScanUnit)
            .ToList();

        // Each batch becomes one unit that holds every ticket of that batch in the facility,
        // including tickets that were not in matchedIds, because the second query loads by batch
        // id.
        units.AddRange(pickTicketsRaw
            .Where(pt => pt.BatchId.HasValue)
            .GroupBy(pt => pt.BatchId!.Value)
            .Select(BuildBatchedScanUnit));

        return units;
    }

    /// <summary>
    ///     Copies the device already assigned to a line of the batch onto
    ///     every line of that batch that has no device yet.
    /// </summary>
    private async Task StampBatchPickLinesAsync(
        Guid batchId)
    {
        // Without an ordering, if lines in the batch carry different devices, which one is copied
        // is not fixed.
        var deviceIdNullable = await _db.PickTicketLines
            .Where(ptl =>
                ptl.PickTicket.BatchId == batchId &&
                ptl.DeviceId != null)
            .Select(ptl => ptl.DeviceId)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        // When no line in the batch has a device yet, nothing is written.
        if (deviceIdNullable != null)
        {
            // This runs as a direct database update and skips the change tracker, so
            // PickTicketLines already loaded in this context keep their old DeviceId.
            await _db.PickTicketLines
                .Where(ptl =>
                    ptl.PickTicket.BatchId == batchId &&
                    ptl.DeviceId == null)
                .ExecuteUpdateAsync(s => s
                    .SetProperty(
                        ptl =>
                            ptl.DeviceId,
                        ptl =>
                            deviceIdNullable))
                .ConfigureAwait(false);
        }
    }

    #endregion
}
