/*
 * Stores fulfillable and work order processes in one OrderProcesses table keyed by Type. It bounds
 * the lengths of the name and colour fields and links each process to a picking process, user
 * groups and orders.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class OrderProcessConfiguration : IEntityTypeConfiguration<OrderProcess>
{
    public void Configure(EntityTypeBuilder<OrderProcess> builder)
    {
        builder.ToTable("OrderProcesses")
            .HasDiscriminator(x => x.Type)
            .HasValue<FulfillableOrderProcess>(OrderProcessType.Fulfillable)
            .HasValue<WorkOrderProcess>(OrderProcessType.WorkOrder);
        builder.Property(x => x.Name).HasMaxLength(100);
        builder.Property(x => x.BgColor).HasMaxLength(7);
        builder.Property(x => x.FgColor).HasMaxLength(7);

        // Restrict blocks deleting a picking process while any order process still references it.
        builder.HasOne(x => x.PickingProcess)
            .WithMany(x => x.AssociatedOrderProcesses)
            .HasForeignKey(x => x.PickingProcessId)
            .OnDelete(DeleteBehavior.Restrict);
        // No delete behavior is given here, so EF's default for this relationship applies.
        builder.HasMany<OrderProcessToUserGroup>(x => x.UserGroups)
            .WithOne(x => x.OrderProcess)
            .HasForeignKey(x => x.OrderProcessId);
        // Deleting a process keeps its orders and clears their OrderProcessId.
        builder.HasMany<Order>(x => x.AssociatedOrders)
            .WithOne(x => x.OrderProcess)
            .HasForeignKey(x => x.OrderProcessId)
            .OnDelete(DeleteBehavior.SetNull);
    }
}
