/*
 * Binds InventoriesView to the view of that name as a keyless type, so its rows are read-only
 * query results without identity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class InventoriesViewConfiguration : IEntityTypeConfiguration<InventoriesView>
{
    public void Configure(EntityTypeBuilder<InventoriesView> builder)
    {
        builder.HasNoKey();
        builder.ToView("InventoriesView");
    }
}
