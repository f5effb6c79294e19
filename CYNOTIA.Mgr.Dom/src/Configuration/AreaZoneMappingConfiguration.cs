/*
 * Maps an area and source zone to one target, either a facility or another zone. The check
 * constraint below ties MappedEntityType to the target: 0 needs FacilityId without TargetZoneId, 1
 * the reverse.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class AreaZoneMappingConfiguration : IEntityTypeConfiguration<AreaZoneMapping>
{
    public void Configure(EntityTypeBuilder<AreaZoneMapping> builder)
    {
        // HasFilter(null) removes the IS NOT NULL filter the SQL Server provider adds by default
        // to unique indexes over nullable columns, so rows with nulls also count toward
        // uniqueness.
        builder.HasIndex(x => new { x.AreaId, x.SourceZoneId })
            .IsUnique()
            .IsClustered(false)
            .HasFilter(null);

        // NoAction makes the database reject deleting an area or zone while mappings still
        // reference it.
        builder.HasOne<Area>(x => x.Area)
            .WithMany()
            .HasForeignKey(x => x.AreaId)
            .OnDelete(DeleteBehavior.NoAction);

        builder.HasOne<Zone>(x => x.SourceZone)
            .WithMany()
            .HasForeignKey(x => x.SourceZoneId)
            .OnDelete(DeleteBehavior.NoAction);

        builder.HasOne<Zone>(x => x.TargetZone)
            .WithMany()
            .HasForeignKey(x => x.TargetZoneId)
            .OnDelete(DeleteBehavior.NoAction);

        builder.HasOne<Facility>(x => x.Facility)
            .WithMany()
            .HasForeignKey(x => x.FacilityId)
            .OnDelete(DeleteBehavior.SetNull);

        // Ensure exactly one target is set (Facility XOR Zone)
        builder.ToTable(t => t.HasCheckConstraint(
            "CK_AreaZoneMapping_ExactlyOneTarget",
            "(MappedEntityType = 0 AND FacilityId IS NOT NULL AND TargetZoneId IS NULL) OR " +
            "(MappedEntityType = 1 AND TargetZoneId IS NOT NULL AND FacilityId IS NULL)"));
    }
}
