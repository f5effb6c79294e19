/*
 * Links order fulfillments to tags many-to-many through the OrderFulfillmentTag join entity, with
 * no navigation back from Tag.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class OrderFulfillmentConfiguration : IEntityTypeConfiguration<OrderFulfillment>
{
    public void Configure(EntityTypeBuilder<OrderFulfillment> builder)
    {
        builder.HasMany(x => x.Tags).WithMany()
            .UsingEntity<OrderFulfillmentTag>();
    }
}
