/*
 * Reads PickTicketLinesView through a keyless entity, which EF queries without tracking and never
 * writes back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class PickTicketLinesViewConfiguration : IEntityTypeConfiguration<PickTicketLinesView>
{
    public void Configure(EntityTypeBuilder<PickTicketLinesView> builder)
    {
        builder.HasNoKey();
        builder.ToView("PickTicketLinesView");
    }
}
