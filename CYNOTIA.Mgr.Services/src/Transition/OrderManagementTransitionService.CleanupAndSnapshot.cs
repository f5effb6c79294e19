using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// Removes every SalesOrder whose OrderNumber has no OrderHeader with the same number, and adds
    /// the outcome to result.
    /// </summary>
    private async Task CleanupOrphanSalesOrdersAsync(SyncResult result, CancellationToken cancellationToken = default)
    {
        // Load all existing OrderHeader.OrderNumbers into a HashSet for O(1) lookup.
        var legacyOrderNumbers = await _context.OrderHeaders
            .Select(oh => oh.OrderNumber)
            .ToHashSetAsync(cancellationToken).ConfigureAwait(false);
        // Keyset-batched scan over SalesOrders; we accumulate the GUIDs of orphans and bulk-delete them.
        var lastSeenId = Guid.Empty;
        var orphanIds = new List<Guid>();
        while (true)
        {
            // Cancelling here discards the orphans found so far; nothing has been deleted yet.
            cancellationToken.ThrowIfCancellationRequested();
            var batch = await _context.SalesOrders
                .AsNoTracking()
                .Where(so => so.Id.CompareTo(lastSeenId) > 0)
                .OrderBy(so => so.Id)
                .Select(so => new { so.Id, so.OrderNumber })
                .Take(1000)
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            if (batch.Count == 0)
                break;
            orphanIds.AddRange(
                batch.Where(p => !legacyOrderNumbers.Contains(p.OrderNumber)).Select(p => p.Id));
            // Advance the keyset to the last Id, which is the largest because the batch is ordered
            // by Id.
            lastSeenId = batch[batch.Count - 1].Id;
            // A short batch means the scan has reached the end. For example, 2,500 orders give
            // batches of 1000, 1000 and 500, and the loop stops without a fourth query. With
            // exactly 2,000 orders, a third query returns an empty batch instead.
            if (batch.Count < 1000)
                break;
        }

        if (orphanIds.Count > 0)
        {
            var deleteResult = await _salesOrderSvc
                .DeleteAsync(orphanIds)
                .ConfigureAwait(false);
            // A failed delete counts every collected orphan as errored, not only some of them.
            if (deleteResult.IsError)
            {
                result.Errored += orphanIds.Count;
                result.Errors.Add($"Orphan SalesOrder delete failed: {string.Join("; ", deleteResult.Errors.Select(e => e.Description))}");
            }
            else
            {
                result.Created += orphanIds.Count;
                result.OrphanOrdersDeleted += orphanIds.Count;
            }
        }
    }
    // Persists a baseline copy of every location's area/zone/facility/putaway-zone assignment for the
    // given attempt, so the assignments can be put back later.
    private async Task<int> SnapshotLocationBaselineAsync(Guid attemptId, CancellationToken cancellationToken = default)
    {
        // Idempotency guard - if this attempt id already has snapshot rows, skip the snapshot entirely
        // so we don't double-write. Returns 0 rows.
        if (await _context.LocationTransitionSnapshots.AnyAsync(s => s.OrderManagementTransitionAttemptId == attemptId, cancellationToken).ConfigureAwait(false))
            return 0;
        var unknownLocationName = _locationSvc.GetUnknownLocationName();
        // Project the baseline FK columns of every location except the unknown sentinel, then save
        // them in chunks, clearing the change tracker after each SaveChanges.
        var query = _context.Locations
            .AsNoTracking()
            .Where(l => l.Name != unknownLocationName);
        // Every baseline is loaded into memory at once; only the writes are chunked.
        var baselines = await query
            .Select(l => new { l.Id, l.AreaId, l.ZoneId, l.FacilityId, l.PutawayZoneId })
            .ToListAsync(cancellationToken).ConfigureAwait(false);
        var totalSnapshotted = 0;
        foreach (var chunk in baselines.Chunk(_snapshotChunkSize))
        {
            foreach (var b in chunk)
            {
                _context.LocationTransitionSnapshots.Add(new LocationTransitionSnapshot
                {
                    OrderManagementTransitionAttemptId = attemptId,
                    LocationId = b.Id,
                    OriginalAreaId = b.AreaId,
                    OriginalZoneId = b.ZoneId,
                    OriginalFacilityId = b.FacilityId,
                    OriginalPutawayZoneId = b.PutawayZoneId,
                });
            }
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            // Keeps the number of tracked entities at one chunk's worth. Each chunk is committed
            // on its own, so a failure partway leaves the earlier chunks saved.
            _context.ChangeTracker.Clear();
            totalSnapshotted += chunk.Length;
        }
        _logger.LogInformation("TRANSITION SNAPSHOT: captured {Count} location baseline row(s) for attempt {AttemptId}.", totalSnapshotted, attemptId);
        return totalSnapshotted;
    }
}
