/*
 * Maps snapshots that each tie one location to one order management transition attempt. Deleting
 * either the attempt or the location cascades to its snapshots.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class LocationTransitionSnapshotConfiguration : IEntityTypeConfiguration<LocationTransitionSnapshot>
{
    public void Configure(EntityTypeBuilder<LocationTransitionSnapshot> builder)
    {
        // Allows at most one snapshot per location within a single attempt.
        builder.HasIndex(x => new { x.OrderManagementTransitionAttemptId, x.LocationId}).IsUnique().IsClustered(false);
        // This index is not unique, so many snapshots of one attempt may share an original area
        // and zone.
        builder.HasIndex(x => new { x.OrderManagementTransitionAttemptId, x.OriginalAreaId, x.OriginalZoneId }).IsClustered(false);
        builder.HasOne(x => x.Attempt).WithMany().HasForeignKey(x => x.OrderManagementTransitionAttemptId).OnDelete(DeleteBehavior.Cascade);
        builder.HasOne(x => x.Location).WithMany().HasForeignKey(x => x.LocationId).OnDelete(DeleteBehavior.Cascade);
    }
}
