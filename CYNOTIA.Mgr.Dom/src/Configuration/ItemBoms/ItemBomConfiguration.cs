/*
 * Maps a BOM header for an item and an optional facility: restricted links to both, cascading
 * ownership of its versions, and indexes on the item-facility pair.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;

namespace CYNOTIA.Mgr.Dom.Configuration.ItemBoms;

internal class ItemBomConfiguration : IEntityTypeConfiguration<ItemBom>
{
    public void Configure(EntityTypeBuilder<ItemBom> builder)
    {
        builder.HasOne<ItemMaster>(x => x.ItemMaster)
            .WithMany(x => x.ItemBoms)
            .HasForeignKey(x => x.ItemMasterId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasOne<Facility>(x => x.Facility)
            .WithMany()
            .HasForeignKey(x => x.FacilityId)
            .OnDelete(DeleteBehavior.NoAction)
            .IsRequired(false);

        // Deleting a BOM removes its versions, and through their own cascades their component
        // lines and substitutes.
        builder.HasMany<ItemBomVersion>(x => x.Versions)
            .WithOne(x => x.ItemBom)
            .HasForeignKey(x => x.ItemBomId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasIndex(x => new { x.ItemMasterId, x.FacilityId }).IsClustered(false);
        // The index is unique only among rows with IsActive = 1, so each pair has one active BOM
        // while any number of inactive ones may coexist; the plain index above covers all rows.
        builder.HasIndex(x => new { x.ItemMasterId, x.FacilityId })
            .HasDatabaseName("UX_ItemBom_Active_PerItemFacility")
            .IsUnique()
            .IsClustered(false)
            .HasFilter("[IsActive] = 1");
    }
}
