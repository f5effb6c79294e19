/*
 * Keyless, read-only mapping of LegacyAllOrderManagerViewItem to the view AllOrderManagerView; the
 * class is marked Obsolete, so any use of it is flagged as obsolete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

[Obsolete]
internal class LegacyAllOrderManagerViewConfiguration : IEntityTypeConfiguration<LegacyAllOrderManagerViewItem>
{
    public void Configure(EntityTypeBuilder<LegacyAllOrderManagerViewItem> builder)
    {
        builder.HasNoKey();
        builder.ToView("AllOrderManagerView");
    }
}
