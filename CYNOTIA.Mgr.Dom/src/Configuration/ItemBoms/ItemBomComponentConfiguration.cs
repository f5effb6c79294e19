/*
 * Maps a BOM component line: decimal precision, its link to an item master, ownership of its
 * substitutes, and non-clustered indexes for reading a version's lines in Sequence order and for
 * finding where an item is used.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;

namespace CYNOTIA.Mgr.Dom.Configuration.ItemBoms;

internal class ItemBomComponentConfiguration : IEntityTypeConfiguration<ItemBomComponent>
{
    public void Configure(EntityTypeBuilder<ItemBomComponent> builder)
    {
        builder.Property(x => x.Quantity).HasPrecision(18, 6);
        builder.Property(x => x.ScrapFactor).HasPrecision(18, 6);

        // Restrict means an item master cannot be deleted while a component still references it.
        builder.HasOne<ItemMaster>(x => x.ItemMaster)
            .WithMany(x => x.ItemBomComponents)
            .HasForeignKey(x => x.ItemMasterId)
            .OnDelete(DeleteBehavior.Restrict);

        // Deleting a component deletes its substitutes along with it.
        builder.HasMany<ItemBomComponentSubstitute>(x => x.Substitutes)
            .WithOne(x => x.ItemBomComponent)
            .HasForeignKey(x => x.ItemBomComponentId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasIndex(x => new { x.ItemBomVersionId, x.Sequence }).IsClustered(false);
        builder.HasIndex(x => x.ItemMasterId).IsClustered(false);
    }
}
