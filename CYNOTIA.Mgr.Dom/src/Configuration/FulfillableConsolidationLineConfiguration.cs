/*
 * Configures the two child collections of a consolidation line, packs and shipping package items,
 * each keyed back by FulfillableConsolidationLineId.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
namespace CYNOTIA.Mgr.Dom.Configuration;

internal class FulfillableConsolidationLineConfiguration : IEntityTypeConfiguration<FulfillableConsolidationLine>
{
  public void Configure(EntityTypeBuilder<FulfillableConsolidationLine> builder)
  {
    // Both relationships use NoAction, so the database refuses to delete a line while any pack or
    // shipping package item still refers to it.
    builder.HasMany(x => x.Packs)
      .WithOne(x => x.FulfillableConsolidationLine)
      .HasForeignKey(x => x.FulfillableConsolidationLineId)
      .OnDelete(DeleteBehavior.NoAction);

    builder.HasMany(x => x.ShippingPackageItems)
      .WithOne(x => x.FulfillableConsolidationLine)
      .HasForeignKey(x => x.FulfillableConsolidationLineId)
      .OnDelete(DeleteBehavior.NoAction);
  }
}
