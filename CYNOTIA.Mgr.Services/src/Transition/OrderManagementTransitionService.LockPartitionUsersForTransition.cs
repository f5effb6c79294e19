/*
 * Removes user-to-facility and user-to-zone links that no longer match the expected assignments,
 * then detaches locations from their facility and zone for partitions the mappings no longer
 * cover. Expected pairs come from BuildExpectedUserAssignments; existing rows are loaded for the
 * mapped facilities or zones, compared in memory, and unmatched rows are bulk-deleted. Location
 * partitions come from this attempt's transition snapshots. Bulk deletes and updates skip the
 * change tracker, so entities already tracked by the context keep their old values.
 */
using System.Collections.Concurrent;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    private async Task LockPartitionUsersForTransitionAsync(
        Guid attemptId,
        IReadOnlyList<AreaZoneMapping> mappings,
        PartitionUserSyncState state,
        CancellationToken cancellationToken)
    {
        var expected = BuildExpectedUserAssignments(mappings, state);
        var expectedFacilityPairs = expected.FacilityPairs;
        var expectedZonePairs = expected.ZonePairs;

        // Only facilities in the expected assignments are scanned, so links to any other facility
        // are never touched; with none mapped, no facility links are removed.
        if (expected.MappedFacilityIds.Count > 0)
        {
            var facilitiesWithAnyMapping = expected.MappedFacilityIds;

            var existingFacilityPairs = await _dbContext.UserFacilities
                .Where(uf => facilitiesWithAnyMapping.Contains(uf.FacilityId))
                .Select(uf => new { uf.Id, uf.UserId, uf.FacilityId })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // A row is an orphan when its (UserId, FacilityId) pair is not expected, e.g. user U
            // on facility F stays only if (U, F) is in the set; orphans are then deleted by row
            // Id.
            var orphanFacilityIds = existingFacilityPairs
                .Where(r => !expectedFacilityPairs.Contains((r.UserId, r.FacilityId)))
                .Select(r => r.Id)
                .ToList();

            if (orphanFacilityIds.Count > 0)
            {
                await _dbContext.UserFacilities
                    .Where(uf => orphanFacilityIds.Contains(uf.Id))
                    .ExecuteDeleteAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        // Same pass for zones: only links to mapped zones are checked and removed.
        if (expected.MappedZoneIds.Count > 0)
        {
            var zonesWithAnyMapping = expected.MappedZoneIds;

            var existingZonePairs = await _dbContext.UserZones
                .Where(uz => zonesWithAnyMapping.Contains(uz.ZoneId))
                .Select(uz => new { uz.Id, uz.UserId, uz.ZoneId })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            var orphanZoneIds = existingZonePairs
                .Where(r => !expectedZonePairs.Contains((r.UserId, r.ZoneId)))
                .Select(r => r.Id)
                .ToList();

            if (orphanZoneIds.Count > 0)
            {
                await _dbContext.UserZones
                    .Where(uz => orphanZoneIds.Contains(uz.Id))
                    .ExecuteDeleteAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        // Returning here skips only the location clearing; the user-link cleanup above has already
        // run.
        if (mappings.Count == 0)
        {
            return;
        }

        // Snapshot partitions whose (area, source zone) pair matches a mapping keep their
        // locations as they are.
        var mappingPairs = mappings
            .Select(m => (m.AreaId, m.SourceZoneId))
            .ToHashSet();

        var distinctSnapshotPairs = await _dbContext.LocationTransitionSnapshots
            .Where(s => s.OrderManagementTransitionAttemptId == attemptId)
            .Select(s => new { s.OriginalAreaId, s.OriginalZoneId })
            .Distinct()
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        foreach (var pair in distinctSnapshotPairs)
        {
            if (mappingPairs.Contains((pair.OriginalAreaId, pair.OriginalZoneId)))
            {
                continue;
            }

            // Each unmapped original (area, zone) pair from this attempt's snapshots loses both
            // FacilityId and ZoneId on its locations; rows where both are already null are
            // filtered out.
            var partitionLocationIds = SnapshotPartitionLocationIds(attemptId, pair.OriginalAreaId, pair.OriginalZoneId);

            await _dbContext.Locations
                .Where(l => partitionLocationIds.Contains(l.Id) && (l.FacilityId != null || l.ZoneId != null))
                .ExecuteUpdateAsync(setters => setters
                    .SetProperty(l => l.FacilityId, default(Guid?))
                    .SetProperty(l => l.ZoneId, default(int?)),
                    cancellationToken)
                .ConfigureAwait(false);
        }

        // Locations with the unknown-location name lose their facility whatever attempt or
        // partition they belong to, while their ZoneId is left unchanged.
        var unknownLocationName = _locationNameProvider.GetUnknownLocationName();

        await _dbContext.Locations
            .Where(l => l.Name == unknownLocationName && l.FacilityId != null)
            .ExecuteUpdateAsync(setters => setters.SetProperty(l => l.FacilityId, default(Guid?)), cancellationToken)
            .ConfigureAwait(false);
    }
}
