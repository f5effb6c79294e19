/*
 * Exposes the UserView database view as a keyless query type, so rows are read untracked and
 * cannot be inserted or updated through EF.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

[Obsolete]
internal class LegacyUserViewConfiguration : IEntityTypeConfiguration<LegacyUserViewItem>
{
    public void Configure(EntityTypeBuilder<LegacyUserViewItem> builder)
    {
        builder.HasNoKey();
        builder.ToView("UserView");
    }
}
