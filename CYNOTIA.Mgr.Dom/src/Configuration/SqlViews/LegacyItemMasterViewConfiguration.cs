/*
 * Maps LegacyItemMasterViewItem to the view ItemMasterView, apart from ItemMastersView, with no
 * key so it is query-only; use is flagged as obsolete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

[Obsolete]
internal class LegacyItemMasterViewConfiguration : IEntityTypeConfiguration<LegacyItemMasterViewItem>
{
    public void Configure(EntityTypeBuilder<LegacyItemMasterViewItem> builder)
    {
        builder.HasNoKey();
        builder.ToView("ItemMasterView");
    }
}
