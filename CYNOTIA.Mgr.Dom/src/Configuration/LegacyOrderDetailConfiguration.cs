/*
 * Configures OrderDetail's two cart links and sets the precision and lengths of its value and
 * color columns.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

[Obsolete]
internal class LegacyOrderDetailConfiguration : IEntityTypeConfiguration<OrderDetail>
{
    public void Configure(EntityTypeBuilder<OrderDetail> builder)
    {
        // Two references point to the cart side, so each one is paired explicitly with its own
        // inverse collection. Without this pairing EF Core cannot match the navigations.
        builder.HasOne(x => x.CurrentCart).WithMany(y => y.CurrentCartOrderDetails);
        builder.HasOne(x => x.PreviousCart).WithMany(y => y.PreviousCartOrderDetails);
        builder.Property(x => x.LineValue).HasPrecision(18, 6);
        builder.Property(x => x.BgColor).HasMaxLength(7);
        builder.Property(x => x.FgColor).HasMaxLength(7);
    }
}
