/*
 * Configures the ZoneTag join rows that connect zones to tags.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class ZoneTagConfiguration : IEntityTypeConfiguration<ZoneTag>
{
    public void Configure(EntityTypeBuilder<ZoneTag> builder)
    {
        // Deleting a zone or a tag cascades to its join rows, so no link is left pointing at a
        // missing row.
        builder.HasOne(x => x.Zone).WithMany()
            .HasForeignKey(x => x.ZoneId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasOne(x => x.Tag).WithMany()
            .HasForeignKey(x => x.TagId)
            .OnDelete(DeleteBehavior.Cascade);

        // A unique index on the pair keeps any tag from being attached to the same zone twice.
        builder.HasIndex(x => new { x.ZoneId, x.TagId }).IsUnique().IsClustered(false);
    }
}
