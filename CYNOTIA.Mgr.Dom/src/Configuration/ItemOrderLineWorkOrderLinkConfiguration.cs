/*
 * Maps the row that ties one order line to the work order it started, with a one-to-one link on
 * both sides.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

/// <summary>
///   EF Core fluent configuration for <see cref="ItemOrderLineWorkOrderLink" />.
/// </summary>
internal class ItemOrderLineWorkOrderLinkConfiguration : IEntityTypeConfiguration<ItemOrderLineWorkOrderLink>
{
  public void Configure(EntityTypeBuilder<ItemOrderLineWorkOrderLink> builder)
  {
    // Removing the order line removes its link, while a work order that still has a link cannot be
    // deleted.
    builder.HasOne(x => x.ItemOrderLine)
      .WithOne(x => x.WorkOrderLink)
      .HasForeignKey<ItemOrderLineWorkOrderLink>(x => x.ItemOrderLineId)
      .OnDelete(DeleteBehavior.Cascade);

    builder.HasOne(x => x.WorkOrder)
      .WithOne(x => x.OriginatingOrderLineLink)
      .HasForeignKey<ItemOrderLineWorkOrderLink>(x => x.WorkOrderId)
      .OnDelete(DeleteBehavior.Restrict);

    // These unique indexes stop one order line or one work order from appearing in two links.
    builder.HasIndex(x => x.ItemOrderLineId).IsUnique();
    builder.HasIndex(x => x.WorkOrderId).IsUnique();
  }
}
