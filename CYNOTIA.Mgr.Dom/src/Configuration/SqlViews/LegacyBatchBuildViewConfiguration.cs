/*
 * Maps LegacyBatchBuildView to the view BatchBuildView with no key, for queries only; the Obsolete
 * mark flags any use of the class.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

[Obsolete]
internal class LegacyBatchBuildViewConfiguration : IEntityTypeConfiguration<LegacyBatchBuildView>
{
    public void Configure(EntityTypeBuilder<LegacyBatchBuildView> builder)
    {
        builder.HasNoKey();
        builder.ToView("BatchBuildView");
    }
}
