/*
 * Maps LegacyBatchView to the view BatchView as keyless, so rows are read but never tracked or
 * saved; any use is flagged as obsolete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

[Obsolete]
internal class LegacyBatchViewConfiguration : IEntityTypeConfiguration<LegacyBatchView>
{
    public void Configure(EntityTypeBuilder<LegacyBatchView> builder)
    {
        builder.HasNoKey();
        builder.ToView("BatchView");
    }
}
