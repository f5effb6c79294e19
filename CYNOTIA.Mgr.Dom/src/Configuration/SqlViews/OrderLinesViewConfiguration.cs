/*
 * Maps OrderLinesView onto a keyless entity whose query results come back untracked and cannot be
 * saved through SaveChanges.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class OrderLinesViewConfiguration : IEntityTypeConfiguration<OrderLinesView>
{
    public void Configure(EntityTypeBuilder<OrderLinesView> builder)
    {
        builder.HasNoKey();
        builder.ToView("OrderLinesView");
    }
}
