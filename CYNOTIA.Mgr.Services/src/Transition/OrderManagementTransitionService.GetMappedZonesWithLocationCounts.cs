/*
 * Builds a zone list for mapping, where each zone carries two counts: how many locations use it as
 * their zone and how many use it as their putaway zone. Zones are loaded with their facility and
 * sorted by sequence, then name. Two grouped count queries run over locations, and the results are
 * joined to the zones in memory.
 */
using System.Text.Json;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Dapper;
using ErrorOr;
using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// The three queries are awaited one after another on the same context. Counts match on both
    /// zone id and facility id, so for zone 5 in facility 2, three locations in facility 2 and one
    /// in facility 7 give LocationsFound 3. A zone with no matching group gets 0, and a missing
    /// facility gives empty name and short code.
    /// </summary>
    public async Task<ErrorOr<List<ZoneMappingItem>>> GetMappedZonesWithLocationCountsAsync(CancellationToken cancellationToken)
    {
        // Step 1: Load MGR zones
        List<Zone> zones = await _db.Zones
            .AsNoTracking()
            .Include(z => z.Facility)
            .OrderBy(z => z.Sequence)
            .ThenBy(z => z.Name)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // Step 2: Load location counts grouped by (ZoneId, FacilityId) from MGR
        var locCounts = await _db.Locations
            .AsNoTracking()
            .Where(l => l.ZoneId != null)
            .GroupBy(l => new { l.ZoneId, l.FacilityId })
            .Select(g => new { g.Key.ZoneId, g.Key.FacilityId, Count = g.Count() })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // Step 3: Load putaway zone location counts grouped by (PutawayZoneId, FacilityId)
        var putawayCounts = await _db.Locations
            .AsNoTracking()
            .Where(l => l.PutawayZoneId != null)
            .GroupBy(l => new { l.PutawayZoneId, l.FacilityId })
            .Select(g => new { g.Key.PutawayZoneId, g.Key.FacilityId, Count = g.Count() })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // Step 4: Map zones with counts
        return zones.Select(z => new ZoneMappingItem
        {
            ZoneId = z.Id,
            Name = z.Name,
            Description = z.Description,
            Sequence = z.Sequence,
            FacilityName = z.Facility?.Name ?? string.Empty,
            FacilityShortCode = z.Facility?.ShortCode ?? string.Empty,
            LocationsFound = locCounts.FirstOrDefault(x => x.ZoneId == z.Id && x.FacilityId == z.FacilityId)?.Count ?? 0,
            PutawayMatchesFound = putawayCounts.FirstOrDefault(x => x.PutawayZoneId == z.Id && x.FacilityId == z.FacilityId)?.Count ?? 0
        }).ToList();
    }
}
