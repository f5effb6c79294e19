/*
 * Ties each performed short to an optional reason code. SetNull means deleting a reason code
 * clears ReasonCodeId on its rows instead of blocking the delete or removing the rows, so that
 * column must be nullable.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PickTicketConsolidationLineShortPerformedConfiguration : IEntityTypeConfiguration<PickTicketConsolidationLineShortPerformed>
{
    public void Configure(EntityTypeBuilder<PickTicketConsolidationLineShortPerformed> builder)
    {
        builder.HasOne<ReasonCode>(x => x.ReasonCode)
            .WithMany()
            .HasForeignKey(x => x.ReasonCodeId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
