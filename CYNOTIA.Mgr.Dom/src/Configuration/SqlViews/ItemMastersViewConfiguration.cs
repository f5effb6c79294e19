/*
 * Binds ItemMastersView to the view of that name as a keyless type, so EF Core queries its rows
 * but never tracks or writes them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class ItemMastersViewConfiguration : IEntityTypeConfiguration<ItemMastersView>
{
    public void Configure(EntityTypeBuilder<ItemMastersView> builder)
    {
        builder.HasNoKey();
        builder.ToView("ItemMastersView");
    }
}
