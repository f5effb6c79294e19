/*
 * Maps each area to a single facility or zone: the unique index on AreaId allows one mapping row
 * per area, and deleting the area deletes that row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class AreaMappingConfiguration : IEntityTypeConfiguration<AreaMapping>
{
    public void Configure(EntityTypeBuilder<AreaMapping> builder)
    {
        builder.HasIndex(x => x.AreaId)
            .IsUnique()
            .IsClustered(false);

        builder.HasOne<Area>(x => x.Area)
            .WithMany()
            .HasForeignKey(x => x.AreaId)
            .OnDelete(DeleteBehavior.Cascade);

        // MappedEntityType decides which key must be filled: 0 requires FacilityId with ZoneId
        // null, 1 the reverse, and any other value fails the check constraint below.
        builder.HasOne<Facility>(x => x.Facility)
            .WithMany()
            .HasForeignKey(x => x.FacilityId)
            .OnDelete(DeleteBehavior.SetNull);

        builder.HasOne<Zone>(x => x.Zone)
            .WithMany()
            .HasForeignKey(x => x.ZoneId)
            .OnDelete(DeleteBehavior.SetNull);

        // Ensure exactly one target is set (Facility XOR Zone)
        builder.ToTable(t => t.HasCheckConstraint(
            "CK_AreaMapping_ExactlyOneTarget",
            "(MappedEntityType = 0 AND FacilityId IS NOT NULL AND ZoneId IS NULL) OR " +
            "(MappedEntityType = 1 AND ZoneId IS NOT NULL AND FacilityId IS NULL)"));
    }
}
