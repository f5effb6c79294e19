/*
 * Binds the keyless OrderFulfillmentLinesView model to the database view of that name; EF reads it
 * without change tracking, and migrations leave the view alone.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class OrderFulfillmentLinesViewConfiguration : IEntityTypeConfiguration<OrderFulfillmentLinesView>
{
    public void Configure(EntityTypeBuilder<OrderFulfillmentLinesView> builder)
    {
        builder.HasNoKey();
        builder.ToView("OrderFulfillmentLinesView");
    }
}
