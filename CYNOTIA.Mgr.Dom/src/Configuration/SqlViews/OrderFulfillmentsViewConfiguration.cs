/*
 * Maps OrderFulfillmentsView as a keyless query type, read untracked.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Configuration.SqlViews;

internal class OrderFulfillmentsViewConfiguration : IEntityTypeConfiguration<OrderFulfillmentsView>
{
    public void Configure(EntityTypeBuilder<OrderFulfillmentsView> builder)
    {
        builder.HasNoKey();
        builder.ToView("OrderFulfillmentsView");
        // Declared as decimal(18, 6), so values run up to 999999999999.999999 with six decimal
        // places.
        builder.Property(x => x.TotalShippingCost)
            .HasPrecision(18, 6);
    }
}
