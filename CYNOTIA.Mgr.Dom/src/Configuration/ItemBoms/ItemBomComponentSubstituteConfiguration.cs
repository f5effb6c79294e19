/*
 * Maps a substitute item for a BOM component: ratio precision, a restricted link to the
 * substitute's item master, and indexes that stop one item being listed twice for the same
 * component and that order a component's substitutes by Priority.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;

namespace CYNOTIA.Mgr.Dom.Configuration.ItemBoms;

internal class ItemBomComponentSubstituteConfiguration : IEntityTypeConfiguration<ItemBomComponentSubstitute>
{
    public void Configure(EntityTypeBuilder<ItemBomComponentSubstitute> builder)
    {
        builder.Property(x => x.SubstitutionRatio).HasPrecision(18, 6);

        builder.HasOne<ItemMaster>(x => x.SubstituteItemMaster)
            .WithMany(x => x.ItemBomComponentSubstitutes)
            .HasForeignKey(x => x.SubstituteItemMasterId)
            .OnDelete(DeleteBehavior.Restrict);

        // Because the pair is unique, saving an item that is already a substitute for that
        // component fails.
        builder.HasIndex(x => new { x.ItemBomComponentId, x.SubstituteItemMasterId })
            .HasDatabaseName("UX_ItemBomComponentSubstitute_PerComponentItem")
            .IsUnique()
            .IsClustered(false);
        builder.HasIndex(x => new { x.ItemBomComponentId, x.Priority }).IsClustered(false);
    }
}
