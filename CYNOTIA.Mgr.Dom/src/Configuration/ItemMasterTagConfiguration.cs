/*
 * Maps the join row that links items to tags, which ItemMaster.Tags uses.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class ItemMasterTagConfiguration : IEntityTypeConfiguration<ItemMasterTag>
{
  public void Configure(EntityTypeBuilder<ItemMasterTag> builder)
  {

    // Deleting an item or a tag also deletes its join rows.
    builder.HasOne(x => x.ItemMaster).WithMany().HasForeignKey(x => x.ItemMasterId).OnDelete(DeleteBehavior.Cascade);

    builder.HasOne(x => x.Tag).WithMany().HasForeignKey(x => x.TagId).OnDelete(DeleteBehavior.Cascade);

    // Allows one row per item and tag pair, so the same tag cannot be attached twice.
    builder.HasIndex(x => new
    {
      x.ItemMasterId,
      x.TagId
    }).IsClustered(false).IsUnique();


  }
}
