/*
 * Gives ShippingBox's weight and three dimensions decimal(18,6) storage.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

[Obsolete]
internal class LegacyShippingBoxConfiguration : IEntityTypeConfiguration<ShippingBox>
{
    public void Configure(EntityTypeBuilder<ShippingBox> builder)
    {
        // Precision 18 with scale 6 leaves 12 integer digits, so the largest value is
        // 999999999999.999999.
        builder.Property(x => x.Weight).HasPrecision(18, 6);
        builder.Property(x => x.Length).HasPrecision(18, 6);
        builder.Property(x => x.Width).HasPrecision(18, 6);
        builder.Property(x => x.Height).HasPrecision(18, 6);
    }
}
