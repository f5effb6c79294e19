/*
 * Stores box weight and dimensions as decimal(18,6), which gives up to 12 whole digits and 6
 * decimals each, so values like 0.254 or 1200.5 fit.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class LegacyBoxConfigConfiguration : IEntityTypeConfiguration<BoxConfig>
{
  public void Configure(EntityTypeBuilder<BoxConfig> builder)
  {
    builder.Property(x => x.BoxWeight).HasPrecision(18, 6);
    builder.Property(x => x.Length).HasPrecision(18, 6);
    builder.Property(x => x.Width).HasPrecision(18, 6);
    builder.Property(x => x.Height).HasPrecision(18, 6);
  }
}
