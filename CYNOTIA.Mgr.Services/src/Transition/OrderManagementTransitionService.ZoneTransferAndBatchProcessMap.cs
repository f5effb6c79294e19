using System.Text.Json;
using ErrorOr;
using LinqKit;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// Updates every snapshotted partition location so that its physical zone is the mapping's
    /// target zone, and — when that target zone belongs to a facility — updates any location in
    /// the partition with no facility assignment so it joins that facility. Locations that
    /// already carry a facility keep it. Returns the number of locations updated.
    /// </summary>
    public async Task<int> ApplyPhysicalZoneTransferAsync(
        Guid attemptId,
        AreaZoneMapping mapping,
        IReadOnlyDictionary<int, Guid?> zoneFacilityIds,
        CancellationToken cancellationToken)
    {
        if (!mapping.TargetZoneId.HasValue)
            return 0;

        var targetZoneId = mapping.TargetZoneId.Value;
        // Both updates filter on this same ID list rather than on the current zone.
        var partitionLocationIds = SnapshotPartitionLocationIds(attemptId, mapping.AreaId,
            mapping.SourceZoneId);

        // Rows already in the target zone are excluded, so they are neither rewritten nor counted.
        // The update runs as one database statement without loading entities.
        var updatedLocations = await umDb.Locations
            .Where(l => partitionLocationIds.Contains(l.Id) &&
                        (l.ZoneId == null || l.ZoneId.Value != targetZoneId))
            .ExecuteUpdateAsync(
                setters => setters.SetProperty(l => l.ZoneId, targetZoneId),
                cancellationToken).ConfigureAwait(false);

        // Skipped when the target zone is missing from the map or maps to a null facility.
        // Existing facility assignments are never overwritten.
        if (zoneFacilityIds.TryGetValue(targetZoneId, out var facilityId) && facilityId.HasValue)
        {
            var targetFacilityId = facilityId.Value;
            updatedLocations += await umDb.Locations
                .Where(l => partitionLocationIds.Contains(l.Id) && l.FacilityId == null)
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(l => l.FacilityId, (Guid?)targetFacilityId),
                    cancellationToken).ConfigureAwait(false);
        }

        return updatedLocations;
    }

    /// <summary>
    /// Looks up the bulk-pick and compartment-pick process IDs in one query.
    /// </summary>
    private async Task<BatchOrderProcessMap> GetBatchOrderProcessMapAsync(CancellationToken cancellationToken)
    {
        var orderProcesses = await umDb.OrderProcesses
            .Where(op => op.Name == _bulkPickOrderProcessName || op.Name == _compartmentPickOrderProcessName)
            .Select(op => new { op.Id, op.Name })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        // A name with no match yields a null ID. If a name occurs twice, the first row returned is
        // used.
        var bulkPickOrderProcessId = orderProcesses
            .FirstOrDefault(x => x.Name == _bulkPickOrderProcessName)?.Id;
        var compartmentPickOrderProcessId = orderProcesses
            .FirstOrDefault(x => x.Name == _compartmentPickOrderProcessName)?.Id;

        return new BatchOrderProcessMap(bulkPickOrderProcessId, compartmentPickOrderProcessId);
    }
}
