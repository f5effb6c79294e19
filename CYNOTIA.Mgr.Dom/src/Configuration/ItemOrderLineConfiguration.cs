/*
 * Maps an order line to its item, a source BOM version, a pick-short record and pick ticket lines,
 * and indexes the columns used to look lines up.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

/// <summary>
///   EF Core fluent configuration for <see cref="ItemOrderLine" />.
/// </summary>
internal class ItemOrderLineConfiguration : IEntityTypeConfiguration<ItemOrderLine>
{
  public void Configure(EntityTypeBuilder<ItemOrderLine> builder)
  {
    // Restrict means an item or BOM version that still has order lines cannot be deleted.
    builder.HasOne(x => x.ItemMaster).WithMany(x => x.OrderLines).HasForeignKey(x => x.ItemMasterId)
      .OnDelete(DeleteBehavior.Restrict);

    builder.HasOne(x => x.SourceItemBomVersion).WithMany().HasForeignKey(x => x.SourceItemBomVersionId)
      .OnDelete(DeleteBehavior.Restrict);

    // The short record holds the foreign key, so an order line has at most one short record.
    builder.HasOne(x => x.Short).WithOne(x => x.OrderLine)
      .HasForeignKey<PickTicketLineShort>(x => x.OrderLineId);

    builder.HasMany(x => x.PickTicketLines).WithOne(x => x.OrderLine)
      .HasForeignKey(x => x.OrderLineId);

    builder.HasIndex(x => x.ItemMasterId);
    builder.HasIndex(x => x.SourceItemBomVersionId);
    builder.HasIndex(x => x.FulfillmentTypeSnapshot);
  }
}
