/*
 * Limits PO line descriptions to 250 characters and stores Value as a decimal with 18 digits, 6 of
 * them after the point.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PoDetailConfiguration : IEntityTypeConfiguration<PoDetail>
{
    public void Configure(EntityTypeBuilder<PoDetail> builder)
    {
        builder.Property(x => x.LineDescription).HasMaxLength(250);
        builder.Property(x => x.Value).HasPrecision(18, 6);
    }
}
