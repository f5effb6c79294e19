/*
 * Maps LegacyLocationViewItem to the view LocationView as a keyless, query-only type; the Obsolete
 * mark flags any use of the class.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

[Obsolete]
internal class LegacyLocationViewConfiguration : IEntityTypeConfiguration<LegacyLocationViewItem>
{
    public void Configure(EntityTypeBuilder<LegacyLocationViewItem> builder)
    {
        builder.HasNoKey();
        builder.ToView("LocationView");
    }
}
