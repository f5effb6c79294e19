/*
 * Maps PickTicketBatchesView as a keyless entity; its rows are read only, with no change tracking
 * and no saving through EF.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class PickTicketBatchesViewConfiguration : IEntityTypeConfiguration<PickTicketBatchesView>
{
    public void Configure(EntityTypeBuilder<PickTicketBatchesView> builder)
    {
        builder.HasNoKey();
        builder.ToView("PickTicketBatchesView");
    }
}
