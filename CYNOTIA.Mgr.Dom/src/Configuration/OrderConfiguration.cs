/*
 * Stores sales, transfer and work orders in one Orders table keyed by Type. It keeps order numbers
 * unique and links orders to tags through the OrderTag join entity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class OrderConfiguration : IEntityTypeConfiguration<Order>
{
    public void Configure(EntityTypeBuilder<Order> builder)
    {
        builder.ToTable("Orders")
            .HasDiscriminator(x => x.Type)
            .HasValue<SalesOrder>(OrderType.SalesOrder)
            .HasValue<TransferOrder>(OrderType.TransferOrder)
            .HasValue<WorkOrder>(OrderType.WorkOrder);
            
        // A bounded length lets the unique index below cover this column, since SQL Server can't
        // use an unbounded string column as an index key.
        builder.Property(x => x.OrderNumber).HasMaxLength(450);
        builder.HasIndex(x => new { OrderNumber = x.OrderNumber }).IsUnique().IsClustered(false);
        
        builder.HasMany<Tag>(x => x.Tags)
            .WithMany()
            .UsingEntity<OrderTag>();
    }
}
