/*
 * Configures inventory rows with Uid as an alternate key, AllocatedQuantity left unmapped, and
 * three optional links: the owning user, the last cycle-count user and the LPN.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
namespace CYNOTIA.Mgr.Dom.Configuration;

public class InventoryConfiguration : IEntityTypeConfiguration<Inventory>
{
  public void Configure(EntityTypeBuilder<Inventory> builder)
  {
    // As a key, Uid gets a unique constraint and cannot be changed once the entity is tracked.
    builder.HasAlternateKey(x => x.Uid);
    // AllocatedQuantity has no column, so it is never saved and cannot be used in database
    // queries.
    builder.Ignore(nameof(Inventory.AllocatedQuantity));

    builder.HasOne(x => x.User)
      .WithMany(x => x.Inventories)
      .HasForeignKey(x => x.UserId)
      .IsRequired(false);

    builder.HasOne(x => x.LastCycleCountUser)
      .WithMany(x => x.CycleCountedInventories)
      .HasForeignKey(x => x.LastCycleCountUserId)
      .IsRequired(false);

    // Deleting an LPN keeps its inventory rows and sets their LpnId to null.
    builder.HasOne(x => x.Lpn)
      .WithMany(x => x.Inventory)
      .HasForeignKey(x => x.LpnId)
      .OnDelete(DeleteBehavior.SetNull)
      .IsRequired(false);
  }
}
