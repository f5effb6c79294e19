/*
 * Configures how a consolidation relates to its packing process and to the order fulfillments that
 * point at it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class FulfillableConsolidationConfiguration : IEntityTypeConfiguration<FulfillableConsolidation>
{
  public void Configure(EntityTypeBuilder<FulfillableConsolidation> builder)
  {
    // Restrict blocks deleting a packing process while any consolidation still references it,
    // instead of removing the consolidation or nulling its key.
    builder.HasOne(x => x.PackingProcess)
      .WithMany(x => x.AssociatedFulfillableConsolidations)
      .HasForeignKey(x => x.PackingProcessId)
      .OnDelete(DeleteBehavior.Restrict);

    builder.HasMany(x => x.OrderFulfillments)
      .WithOne(x => x.FulfillableConsolidation)
      .HasForeignKey(x => x.FulfillableConsolidationId)
      .OnDelete(DeleteBehavior.NoAction);
  }
}
