/*
 * Configures the join rows between order fulfillments and tags. Each row points at one fulfillment
 * and one tag and is deleted when either of them is deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class OrderFulfillmentTagConfiguration : IEntityTypeConfiguration<OrderFulfillmentTag>
{
    public void Configure(EntityTypeBuilder<OrderFulfillmentTag> builder)
    {
        builder.HasOne<OrderFulfillment>(x => x.OrderFulfillment)
            .WithMany().HasForeignKey(x => x.OrderFulfillmentId).OnDelete(DeleteBehavior.Cascade);
        builder.HasOne<Tag>(x => x.Tag)
            .WithMany().HasForeignKey(x => x.TagId).OnDelete(DeleteBehavior.Cascade);
        // A given tag can be attached to a fulfillment only once.
        builder.HasIndex(x => new { OrderFulfillmentId = x.OrderFulfillmentId, TagId = x.TagId }).IsUnique().IsClustered(false);
    }
}
