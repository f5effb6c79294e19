/*
 * Maps consolidation lines the same way as their consolidations. They share one
 * PickTicketConsolidationLines table split by the Type discriminator, with limits on the colour
 * columns and links to the item master and short records.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PickTicketConsolidationLineConfiguration : IEntityTypeConfiguration<PickTicketConsolidationLine>
{
    public void Configure(EntityTypeBuilder<PickTicketConsolidationLine> builder)
    {
        builder.ToTable("PickTicketConsolidationLines")
            .HasDiscriminator(x => x.Type)
            .HasValue<Entities.FulfillableConsolidationLine>(PickTicketConsolidationLineType.Fulfillable)
            .HasValue<Entities.AssemblyConsolidationLine>(PickTicketConsolidationLineType.Assembly);

        // Both colour columns are capped at seven characters, and the database rejects longer
        // values on save.
        builder.Property(x => x.BgColor).HasMaxLength(7);
        builder.Property(x => x.FgColor).HasMaxLength(7);

        // Restrict blocks deleting an item master that still has consolidation lines. The inverse
        // collection lets ItemMaster.ConsolidationLines load those lines.
        builder.HasOne<Entities.ItemMaster>(x => x.ItemMaster)
            .WithMany(x => x.ConsolidationLines)
            .HasForeignKey(x => x.ItemMasterId)
            .OnDelete(DeleteBehavior.Restrict);

        // Many lines can point at one short record. NoAction means deleting the short does not
        // cascade to these lines.
        builder.HasOne<Entities.PickTicketConsolidationLineShort>(x => x.Short)
            .WithMany(x => x.ConsolidationLines)
            .HasForeignKey(x => x.ShortId)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
