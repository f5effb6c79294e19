/*
 * Loads, in one pass, the user assignments touched by a set of area-to-zone mappings and returns
 * them as in-memory lookups in a PartitionUserSyncState. Distinct area, source-zone and
 * target-zone ids are taken from the mappings and used to query users per area, users per source
 * zone and the facility of each target zone. All existing user-facility and user-zone pairs are
 * also read, unfiltered.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json;

using ErrorOr;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Transition
{
    public partial class OrderManagementTransitionService : IOrderManagementTransitionService
    {
        private async Task<PartitionUserSyncState> BuildPartitionSyncStateAsync(
                List<AreaZoneMapping> mappings,
                CancellationToken cancellationToken)
        {
             var mappedAreaIds = mappings.Where(m => m.AreaId.HasValue).Select(m => m.AreaId!.Value).Distinct().ToList();
             var sourceZoneIds = mappings.Where(m => m.SourceZoneId.HasValue).Select(m => m.SourceZoneId!.Value).Distinct().ToList();
             // Only mappings whose entity type is Zone contribute target zones.
             var targetZoneIds = mappings.Where(m => m.MappedEntityType == AreaMappedEntityType.Zone && m.TargetZoneId.HasValue).Select(m => m.TargetZoneId!.Value).Distinct().ToList();

             // Contains on the id list becomes an SQL IN filter; users named "DELETED_USER" are
             // excluded through the correlated Any subquery.
             var usersArea = await _dbContext.UserAreas
                 .Where(ua => mappedAreaIds.Contains(ua.AreaId) && _dbContext.Users.Any(u => u.Id == ua.UserId && u.UserName != "DELETED_USER"))
                 .Select(ua => new { ua.AreaId, ua.UserId })
                 .ToListAsync(cancellationToken)
                 .ConfigureAwait(false);

             var usersZone = await _dbContext.UserZones
                 .Where(uz => sourceZoneIds.Contains(uz.ZoneId) && _dbContext.Users.Any(u => u.Id == uz.UserId && u.UserName != "DELETED_USER"))
                 .Select(uz => new { uz.ZoneId, uz.UserId })
                 .ToListAsync(cancellationToken)
                 .ConfigureAwait(false);

             // Target zone ids with no row in Zones are simply absent from this dictionary.
             var zoneFacilityIds = await _dbContext.Zones
                 .Where(z => targetZoneIds.Contains(z.Id))
                 .Select(z => new { z.Id, z.FacilityId })
                 .ToDictionaryAsync(z => z.Id, z => z.FacilityId, cancellationToken)
                 .ConfigureAwait(false);

             var heldUsersFac = await _dbContext.UserFacilities
                 .Select(uf => new { uf.UserId, uf.FacilityId })
                 .ToListAsync(cancellationToken)
                 .ConfigureAwait(false);

             var heldUsersZone = await _dbContext.UserZones
                 .Select(uz => new { uz.UserId, uz.ZoneId })
                 .ToListAsync(cancellationToken)
                 .ConfigureAwait(false);

             // Areas or zones with no users get no key: for example, rows (5,1) and (5,2) yield
             // UsersByArea[5] = [1,2]. The hash sets of pairs drop duplicates and allow quick
             // membership checks.
             return new PartitionUserSyncState
             {
                 UsersByArea = usersArea.GroupBy(ua => ua.AreaId).ToDictionary(g => g.Key, g => g.Select(x => x.UserId).ToList()),
                 UsersByLegacyZone = usersZone.GroupBy(uz => uz.ZoneId).ToDictionary(g => g.Key, g => g.Select(x => x.UserId).ToList()),
                 ZoneFacilityIds = zoneFacilityIds,
                 HeldUserFacilities = heldUsersFac.Select(p => (p.UserId, p.FacilityId)).ToHashSet(),
                 HeldUserZones = heldUsersZone.Select(p => (p.UserId, p.ZoneId)).ToHashSet()
             };
        }
    }
}
