/*
 * Configures pick ticket lines as the hub that links consolidation lines, a single consolidation
 * short, performed shorts, the item master and two carts.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PickTicketLineConfiguration : IEntityTypeConfiguration<PickTicketLine>
{
    public void Configure(EntityTypeBuilder<PickTicketLine> builder)
    {
        builder.HasMany<Entities.Abstract.PickTicketConsolidationLine>(x => x.ConsolidationLines)
            .WithOne(x => x.PickTicketLine)
            .HasForeignKey(x => x.PickTicketLineId)
            .OnDelete(DeleteBehavior.NoAction);

        // This is one-to-one. The generic HasForeignKey puts PickTicketLineId on the short, which
        // makes the short the dependent side, so each pick ticket line has at most one short.
        builder.HasOne<PickTicketConsolidationLineShort>(x => x.ConsolidationShort)
            .WithOne(x => x.PickTicketLine)
            .HasForeignKey<PickTicketConsolidationLineShort>(x => x.PickTicketLineId)
            .OnDelete(DeleteBehavior.NoAction);

        // NoAction means removing a pick ticket line does not cascade to its performed shorts or
        // consolidation lines, so those must be dealt with first.
        builder.HasMany<PickTicketLineShortPerformed>(x => x.ShortsPerformed)
            .WithOne(x => x.PickTicketLine)
            .HasForeignKey(x => x.PickTicketLineId)
            .OnDelete(DeleteBehavior.NoAction);

        builder.HasOne<ItemMaster>(x => x.ItemMaster)
            .WithMany(x => x.PickTicketLines)
            .HasForeignKey(x => x.ItemMasterId)
            .OnDelete(DeleteBehavior.Restrict);

        // The two relationships to Cart need separate inverse collections so EF can tell the
        // current cart from the previous one. No foreign key or delete behaviour is given here, so
        // EF conventions choose both.
        builder.HasOne<Cart>(x => x.CurrentCart)
            .WithMany(y => y.CurrentCartPickTicketLines);

        builder.HasOne<Cart>(x => x.PreviousCart)
            .WithMany(y => y.PreviousCartPickTicketLines);

        builder.Property(x => x.BgColor).HasMaxLength(7);
        builder.Property(x => x.FgColor).HasMaxLength(7);
    }
}
