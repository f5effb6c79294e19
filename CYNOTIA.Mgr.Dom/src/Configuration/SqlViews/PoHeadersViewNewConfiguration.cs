/*
 * Maps PoHeadersViewNew as a keyless entity; EF queries the view untracked and never writes to it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class PoHeadersViewNewConfiguration : IEntityTypeConfiguration<PoHeadersViewNew>
{
    public void Configure(EntityTypeBuilder<PoHeadersViewNew> builder)
    {
        builder.HasNoKey();
        builder.ToView("PoHeadersViewNew");
    }
}
