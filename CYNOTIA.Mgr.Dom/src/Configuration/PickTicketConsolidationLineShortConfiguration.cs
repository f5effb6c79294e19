/*
 * Links each consolidation line short to the shorts performed against it, as one short to many
 * performed rows joined on ShortId. NoAction keeps deleting a short from cascading to those rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PickTicketConsolidationLineShortConfiguration : IEntityTypeConfiguration<PickTicketConsolidationLineShort>
{
    public void Configure(EntityTypeBuilder<PickTicketConsolidationLineShort> builder)
    {
        builder.HasMany<PickTicketConsolidationLineShortPerformed>(x => x.ShortsPerformed)
            .WithOne(x => x.Short)
            .HasForeignKey(x => x.ShortId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
