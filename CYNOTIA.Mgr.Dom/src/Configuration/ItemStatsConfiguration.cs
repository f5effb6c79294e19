/*
 * Maps item stats rows: Uid is an alternate key, and the two averages are decimal(18,6), so an
 * average like 3.3333333 is stored as 3.333333.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class ItemStatsConfiguration : IEntityTypeConfiguration<ItemMasterStats>
{
  public void Configure(EntityTypeBuilder<ItemMasterStats> builder)
  {

    builder.HasAlternateKey(x => x.Uid);

    builder.Property(x => x.AverageOrderedQuantity).HasPrecision(18, 6);
    builder.Property(x => x.AverageLocationQuantity).HasPrecision(18, 6);

  }
}
