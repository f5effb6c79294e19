/*
 * Maps LegacyInventoryViewItem to InventoryView, a view apart from InventoriesView, as keyless and
 * read-only; the Obsolete mark flags any use of it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

[Obsolete]
internal class LegacyInventoryViewConfiguration : IEntityTypeConfiguration<LegacyInventoryViewItem>
{
    public void Configure(EntityTypeBuilder<LegacyInventoryViewItem> builder)
    {
        builder.HasNoKey();
        builder.ToView("InventoryView");
    }
}
