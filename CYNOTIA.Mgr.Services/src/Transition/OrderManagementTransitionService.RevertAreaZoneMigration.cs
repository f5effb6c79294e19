/*
 * Undoes the area/zone migration for one transition attempt by working directly against the
 * database. If the attempt recorded location snapshots, it clears the area and zone on those
 * locations, then derives target zones and facilities from every area-zone mapping row and deletes
 * the user assignments that point at them. It also lists the target zones that no longer hold any
 * location or putaway location, and logs the counts. The updates and deletes run as set-based
 * statements, so tracked entities in the context are not refreshed.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition
{
    public partial class OrderManagementTransitionService
    {
        /// <summary>
        /// Returns a result whose counts stay at their defaults when nothing is reverted or a
        /// target list is empty.
        /// </summary>
        public async Task<ErrorOr<AreaZoneRevertResult>> RevertAreaZoneMigrationAsync(
            Guid attemptId,
            CancellationToken cancellationToken = default)
        {
            var result = new AreaZoneRevertResult();

            var snapshotsExist = await _context.LocationTransitionSnapshots
                .AnyAsync(s => s.OrderManagementTransitionAttemptId == attemptId, cancellationToken)
                .ConfigureAwait(false);

            if (!snapshotsExist)
            {
                // No snapshots are recorded for this attempt - nothing to revert.
                return result;
            }

            // Pass 1 - reset area/zone on the locations captured in this attempt's snapshots.
            result.LocationsRestored = await _context.Locations
                .Where(l => _context.LocationTransitionSnapshots.Any(s =>
                    s.OrderManagementTransitionAttemptId == attemptId && s.LocationId == l.Id))
                .ExecuteUpdateAsync(setters => setters
                    .SetProperty(l => l.AreaId, l => null)
                    .SetProperty(l => l.ZoneId, l => null),
                    cancellationToken)
                .ConfigureAwait(false);

            // Reads every mapping row without tracking; the query is not filtered by the attempt.
            var mappings = await _context.AreaZoneMappings
                .AsNoTracking()
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Only zone-type mappings that have a target contribute; Distinct keeps repeated
            // targets out of the later Contains lists.
            var zoneTargets = mappings
                .Where(m => m.MappedEntityType == AreaMappedEntityType.Zone && m.TargetZoneId.HasValue)
                .Select(m => m.TargetZoneId!.Value)
                .Distinct()
                .ToList();

            // Facilities come from facility-type mappings plus the facilities owning the target
            // zones; for example, a facility mapping to F1 and a zone mapping to Z1 in F2 gives
            // {F1, F2}, and the final Distinct drops any overlap.
            var facilityTargets = mappings
                .Where(m => m.MappedEntityType == AreaMappedEntityType.Facility && m.FacilityId.HasValue)
                .Select(m => m.FacilityId!.Value)
                .Concat(await _context.Zones
                    .Where(z => zoneTargets.Contains(z.Id) && z.FacilityId != null)
                    .Select(z => z.FacilityId!.Value)
                    .Distinct()
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false))
                .Distinct()
                .ToList();

            // Pass 2 - remove the user-assignment rows against the migrated targets.
            if (facilityTargets.Count > 0)
            {
                // The Count guard skips the delete for an empty list, leaving this count
                // unchanged.
                result.UserFacilityAssignmentsRemoved = await _context.UserFacilities
                    .Where(uf => facilityTargets.Contains(uf.FacilityId))
                    .ExecuteDeleteAsync(cancellationToken)
                    .ConfigureAwait(false);
            }

            // Both zone steps depend on the zone targets, so they share one guard.
            if (zoneTargets.Count > 0)
            {
                // A zone name that is null is reported as an empty string in EmptyTargetZones.
                result.UserZoneAssignmentsRemoved = await _context.UserZones
                    .Where(uz => zoneTargets.Contains(uz.ZoneId))
                    .ExecuteDeleteAsync(cancellationToken)
                    .ConfigureAwait(false);

                // Target zones that hold no locations at all.
                result.EmptyTargetZones = await _context.Zones
                    .Where(z => zoneTargets.Contains(z.Id) &&
                                !z.Locations.Any() &&
                                !z.PutawayLocations.Any())
                    .Select(z => z.Name ?? string.Empty)
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);
            }

            // The log records the restore and removal counts but not the empty target zones.
            _logger.LogInformation(
                "TRANSITION REVERT: restored {Restored} location(s) for attempt {AttemptId}; removed {Facilities} user-facility and {Zones} user-zone assignment(s).",
                result.LocationsRestored, attemptId, result.UserFacilityAssignmentsRemoved, result.UserZoneAssignmentsRemoved);

            return result;
        }
    }
}
