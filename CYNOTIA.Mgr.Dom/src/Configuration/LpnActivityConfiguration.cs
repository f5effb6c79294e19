/*
 * Links an LPN activity one-to-one with a pick ticket consolidation line and with a pick ticket
 * line, and LpnActivity holds both foreign keys.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class LpnActivityConfiguration : IEntityTypeConfiguration<LpnActivity>
{
    public void Configure(EntityTypeBuilder<LpnActivity> builder)
    {
        // In a one-to-one link, HasForeignKey<LpnActivity> is what marks LpnActivity as the
        // dependent side.
        builder.HasOne<PickTicketConsolidationLine>(x => x.PickTicketConsolidationLine)
            .WithOne(x => x.LpnActivity)
            .HasForeignKey<LpnActivity>(x => x.PickTicketConsolidationLineId);
        builder.HasOne<PickTicketLine>(x => x.PickTicketLine)
            .WithOne(x => x.LpnActivity)
            .HasForeignKey<LpnActivity>(x => x.PickTicketLineId);
    }
}
