/*
 * Configures a routing plan entry: its assigned facility, an optional one-to-one pick ticket, a
 * self-reference recording reroutes, and the transfer orders generated from it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
namespace CYNOTIA.Mgr.Dom.Configuration;

internal class FulfillmentRoutingPlanEntryConfiguration : IEntityTypeConfiguration<FulfillmentRoutingPlanEntry>
{
  public void Configure(EntityTypeBuilder<FulfillmentRoutingPlanEntry> builder)
  {
    builder.Property(x => x.Notes).HasMaxLength(1000);

    builder.HasOne(x => x.Facility)
      .WithMany(x => x.AssignedPlanEntries)
      .HasForeignKey(x => x.FacilityId)
      .OnDelete(DeleteBehavior.Restrict);

    // The pick ticket key is stored on the entry, so each pick ticket belongs to at most one
    // entry.
    builder.HasOne(x => x.PickTicket)
      .WithOne(x => x.FulfillmentRoutingPlanEntry)
      .HasForeignKey<FulfillmentRoutingPlanEntry>(x => x.PickTicketId)
      .OnDelete(DeleteBehavior.NoAction);

    // A rerouted entry stores the id of the entry it came from, and one source can have several;
    // NoAction keeps a source entry from being deleted while others point at it.
    builder.HasOne(x => x.ReroutedFromEntry)
      .WithMany(x => x.ReroutedToEntries)
      .HasForeignKey(x => x.ReroutedFromEntryId)
      .OnDelete(DeleteBehavior.NoAction);

    builder.HasMany(x => x.GeneratedTransferOrders)
      .WithOne(x => x.OriginatingPlanEntry)
      .HasForeignKey(x => x.OriginatingPlanEntryId)
      .OnDelete(DeleteBehavior.NoAction);
    
    // This index is not unique, so two entries of one plan may share a Sequence; its leading
    // PlanId also serves lookups by plan alone.
    builder.HasIndex(x => new { x.PlanId, x.Sequence }).IsClustered(false);
    builder.HasIndex(x => x.FacilityId).IsClustered(false);
  }
}
