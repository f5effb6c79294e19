/*
 * Maps a BOM version: the notes length, yield precision, cascading ownership of its component
 * lines, and indexes that keep version numbers unique within a BOM and allow at most one version
 * per BOM with Status 1.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;

namespace CYNOTIA.Mgr.Dom.Configuration.ItemBoms;

internal class ItemBomVersionConfiguration : IEntityTypeConfiguration<ItemBomVersion>
{
    public void Configure(EntityTypeBuilder<ItemBomVersion> builder)
    {
        builder.Property(x => x.Notes).HasMaxLength(1000);
        builder.Property(x => x.Yield).HasPrecision(18, 6);

        builder.HasMany<ItemBomComponent>(x => x.Components)
            .WithOne(x => x.ItemBomVersion)
            .HasForeignKey(x => x.ItemBomVersionId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasIndex(x => new { x.ItemBomId, x.VersionNumber })
            .HasDatabaseName("UX_ItemBomVersion_PerBom")
            .IsUnique()
            .IsClustered(false);
        // Filtered to Status = 1, so saving a second version with that status in the same BOM
        // fails, while other statuses are unrestricted.
        builder.HasIndex(x => x.ItemBomId)
            .HasDatabaseName("UX_ItemBomVersion_Active_PerBom")
            .IsUnique()
            .IsClustered(false)
            .HasFilter("[Status] = 1");
        builder.HasIndex(x => new { x.ItemBomId, x.Status }).IsClustered(false);
    }
}
