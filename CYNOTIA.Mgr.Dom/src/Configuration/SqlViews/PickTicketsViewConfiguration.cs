/*
 * Maps PickTicketsView as a keyless query type; its rows come back untracked and cannot be saved.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class PickTicketsViewConfiguration : IEntityTypeConfiguration<PickTicketsView>
{
    public void Configure(EntityTypeBuilder<PickTicketsView> builder)
    {
        builder.HasNoKey();
        builder.ToView("PickTicketsView");
    }
}
