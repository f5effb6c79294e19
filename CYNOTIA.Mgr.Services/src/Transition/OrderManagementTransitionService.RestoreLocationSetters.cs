/*
 * Produces a setter configuration for an Entity Framework Core bulk update that puts each
 * location's zone, facility and putaway zone back to the values recorded in its transition
 * snapshot for one attempt. Each setter runs as a correlated subquery, so the restore happens in
 * the database without loading locations.
 */
using Microsoft.EntityFrameworkCore.Query;
using System;
using System.Linq;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;

namespace CYNOTIA.Mgr.Services.Transition
{
    public partial class OrderManagementTransitionService : IOrderManagementTransitionService
    {
        /// <summary>
        /// Builds the setter calls that restore a Location's ZoneId, FacilityId and
        /// PutawayZoneId from the snapshot captured for <paramref name="attemptId"/>.
        /// </summary>
        private Action<UpdateSettersBuilder<Location>> RestoreLocationSetters(Guid attemptId)
        {
            // Each property repeats the same filter, matching on both attempt and location id, so
            // a location only reads its own snapshot row. If no row matches, FirstOrDefault yields
            // the type's default and that default is written over the current value.
            return setters => setters
                .SetProperty(l => l.ZoneId, l => _context.LocationTransitionSnapshots
                    .Where(s => s.OrderManagementTransitionAttemptId == attemptId && s.LocationId == l.Id)
                    .Select(s => s.OriginalZoneId)
                    .FirstOrDefault())
                .SetProperty(l => l.FacilityId, l => _context.LocationTransitionSnapshots
                    .Where(s => s.OrderManagementTransitionAttemptId == attemptId && s.LocationId == l.Id)
                    .Select(s => s.OriginalFacilityId)
                    .FirstOrDefault())
                .SetProperty(l => l.PutawayZoneId, l => _context.LocationTransitionSnapshots
                    .Where(s => s.OrderManagementTransitionAttemptId == attemptId && s.LocationId == l.Id)
                    .Select(s => s.OriginalPutawayZoneId)
                    .FirstOrDefault());
        }
    }
}
