/*
 * Maps the pick ticket consolidation hierarchy for Entity Framework Core. Both consolidation kinds
 * share one PickTicketConsolidations table and are told apart by the Type column. Each
 * consolidation has a unique number and links to its order, facility, lines and pick tickets.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PickTicketConsolidationConfiguration : IEntityTypeConfiguration<PickTicketConsolidation>
{
    public void Configure(EntityTypeBuilder<PickTicketConsolidation> builder)
    {
        // This is a table-per-hierarchy mapping. A row whose Type is Fulfillable loads as
        // FulfillableConsolidation, and a row whose Type is Assembly loads as
        // AssemblyConsolidation.
        builder.ToTable("PickTicketConsolidations")
            .HasDiscriminator(x => x.Type)
            .HasValue<Entities.FulfillableConsolidation>(Entities.Enums.PickTicketConsolidationType.Fulfillable)
            .HasValue<Entities.AssemblyConsolidation>(Entities.Enums.PickTicketConsolidationType.Assembly);

        builder.Property(x => x.PickTicketConsolidationNumber).HasMaxLength(450);
        // A length of 450 lets SQL Server index the column. The unique index makes saving a second
        // consolidation with the same number fail.
        builder.HasIndex(x => x.PickTicketConsolidationNumber).IsClustered(false).IsUnique(true);

        // Restrict blocks deleting an order or facility while a consolidation still refers to it.
        builder.HasOne<Entities.Abstract.Order>(x => x.Order)
            .WithMany()
            .HasForeignKey(x => x.OrderId)
            .OnDelete(DeleteBehavior.Restrict);

        builder.HasOne<Entities.Facility>(x => x.Facility)
            .WithMany()
            .HasForeignKey(x => x.FacilityId)
            .OnDelete(DeleteBehavior.Restrict);

        // NoAction creates no cascade, so a consolidation's lines and pick tickets must be removed
        // or detached before the consolidation is deleted.
        builder.HasMany<PickTicketConsolidationLine>(x => x.Lines)
            .WithOne(x => x.Consolidation)
            .HasForeignKey(x => x.ConsolidationId)
            .OnDelete(DeleteBehavior.NoAction);

        builder.HasMany<Entities.PickTicket>(x => x.PickTickets)
            .WithOne(x => x.PickTicketConsolidation)
            .HasForeignKey(x => x.PickTicketConsolidationId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
