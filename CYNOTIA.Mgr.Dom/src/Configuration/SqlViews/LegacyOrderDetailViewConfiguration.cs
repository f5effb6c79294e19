/*
 * Maps LegacyOrderDetailViewItem to the view OrderDetailView with no key, so its rows are read and
 * never tracked; any use is flagged as obsolete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

[Obsolete]
internal class LegacyOrderDetailViewConfiguration : IEntityTypeConfiguration<LegacyOrderDetailViewItem>
{
    public void Configure(EntityTypeBuilder<LegacyOrderDetailViewItem> builder)
    {
        builder.HasNoKey();
        builder.ToView("OrderDetailView");
    }
}
