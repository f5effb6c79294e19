/*
 * Configures the join rows behind Order's many-to-many Tags. Removing an order or a tag removes
 * the rows that point to it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class OrderTagConfiguration : IEntityTypeConfiguration<OrderTag>
{
    public void Configure(EntityTypeBuilder<OrderTag> builder)
    {
        builder.HasOne<Order>(x => x.Order)
            .WithMany().HasForeignKey(x => x.OrderId).OnDelete(DeleteBehavior.Cascade);
        builder.HasOne<Tag>(x => x.Tag)
            .WithMany().HasForeignKey(x => x.TagId).OnDelete(DeleteBehavior.Cascade);
        // Stops the same tag from being attached twice to one order.
        builder.HasIndex(x => new { OrderId = x.OrderId, TagId = x.TagId }).IsUnique().IsClustered(false);
    }
}
