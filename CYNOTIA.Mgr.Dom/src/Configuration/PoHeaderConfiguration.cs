/*
 * Caps PO numbers at 450 characters so they can be indexed. The named index speeds lookups by PO
 * number but, unlike the other number indexes here, is not unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PoHeaderConfiguration : IEntityTypeConfiguration<PoHeader>
{
    public void Configure(EntityTypeBuilder<PoHeader> builder)
    {
        builder.Property(x => x.PoNumber).HasMaxLength(450);
        builder.HasIndex(x => new { x.PoNumber}).HasDatabaseName("PoHeaders_PoNumber").IsClustered(false);
    }
}
