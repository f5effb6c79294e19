/*
 * Builds a read-only report of a company's non-deleted zones that have no facility, for a
 * zone-mapping session. The zones are loaded sorted by name, then two grouped count queries over
 * locations and putaway locations are limited to those zone ids. The counts are then matched to
 * each zone in memory.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// The queries run one after another on the caller's context, and nothing is written back.
    /// </summary>
    public async Task<ZoneMappingSessionInfo> GetUnmappedZonesAsync(ManagerContext db, int companyId, CancellationToken cancellationToken)
    {
        // All zones that currently have no facility assigned.
        var unmappedZones = await db.Zones
            .AsNoTracking()
            .Where(z => z.CompanyId == companyId && z.FacilityId == null && !z.IsDeleted)
            .OrderBy(z => z.Name)
            .ToListAsync(cancellationToken);

        // The ids are held as int? so they can be matched with Contains against the location and
        // putaway zone-id columns. When no zone is unmapped, the list is empty and both count
        // queries return no rows.
        var zoneIds = unmappedZones.Select(z => (int?)z.Id).ToList();

        // Location counts per unmapped zone (excluding deleted).
        var locCounts = await db.Locations
            .AsNoTracking()
            .Where(l => l.CompanyId == companyId && !l.IsDeleted && zoneIds.Contains(l.ZoneId))
            .GroupBy(l => new { l.ZoneId, l.FacilityId })
            .Select(g => new { g.Key.ZoneId, g.Key.FacilityId, Count = g.Count() })
            .ToListAsync(cancellationToken);

        // Putaway-location counts per unmapped zone (excluding deleted).
        var putawayCounts = await db.PutawayLocations
            .AsNoTracking()
            .Where(p => p.CompanyId == companyId && !p.IsDeleted && zoneIds.Contains(p.PutawayZoneId))
            .GroupBy(p => new { p.PutawayZoneId, p.FacilityId })
            .Select(g => new { g.Key.PutawayZoneId, g.Key.FacilityId, Count = g.Count() })
            .ToListAsync(cancellationToken);

        // Counts are grouped by zone and facility, so a zone can have several rows that the totals
        // add up. For example, rows (zone 5, facility 1, 3) and (zone 5, no facility, 2) give
        // LocationCount 5 and two breakdown entries.
        var view = unmappedZones.Select(z => new ZoneMappingItem
        {
            ZoneId = z.Id,
            ZoneName = z.Name,
            CurrentFacilityId = z.FacilityId,
            CurrentFacilityName = z.Facility?.Name,
            LocationCount = locCounts.Where(c => c.ZoneId == z.Id).Sum(c => c.Count),
            PutawayLocationCount = putawayCounts.Where(c => c.PutawayZoneId == z.Id).Sum(c => c.Count),
            LocationFacilityCounts = locCounts.Where(c => c.ZoneId == z.Id)
                .Select(c => new LocationFacilityCount { FacilityId = c.FacilityId, Count = c.Count }).ToList(),
            PutawayLocationFacilityCounts = putawayCounts.Where(c => c.PutawayZoneId == z.Id)
                .Select(c => new LocationFacilityCount { FacilityId = c.FacilityId, Count = c.Count }).ToList()
        }).ToList();

        return new ZoneMappingSessionInfo
        {
            UnmappedZones = view
        };
    }
}
