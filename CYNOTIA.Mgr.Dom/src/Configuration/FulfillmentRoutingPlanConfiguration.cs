/*
 * Configures a routing plan as the one-to-one child of an order, linked to a routing process and
 * owning its entries.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
namespace CYNOTIA.Mgr.Dom.Configuration;

internal class FulfillmentRoutingPlanConfiguration : IEntityTypeConfiguration<FulfillmentRoutingPlan>
{
  public void Configure(EntityTypeBuilder<FulfillmentRoutingPlan> builder)
  {
    builder.Property(x => x.Notes).HasMaxLength(1000);

    // The foreign key sits on the plan, and the unique OrderId index allows one plan per order;
    // deleting the order deletes its plan, which in turn deletes its entries.
    builder.HasOne(x => x.Order)
      .WithOne(x => x.FulfillmentRoutingPlan)
      .HasForeignKey<FulfillmentRoutingPlan>(x => x.OrderId)
      .OnDelete(DeleteBehavior.Cascade);
    builder.HasIndex(x => x.OrderId).IsClustered(false).IsUnique();

    // Processes have no navigation back to plans, and Restrict keeps a process from being deleted
    // while plans use it.
    builder.HasOne(x => x.FulfillmentRoutingProcess)
      .WithMany()
      .HasForeignKey(x => x.FulfillmentRoutingProcessId)
      .OnDelete(DeleteBehavior.Restrict);

    builder.HasMany(x => x.Entries)
      .WithOne(x => x.Plan)
      .HasForeignKey(x => x.PlanId)
      .OnDelete(DeleteBehavior.Cascade);
  }
}
