/*
 * Links pick tickets to their lines and to tags. Tags go through the PickTicketTag join entity,
 * with no navigation back from Tag.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PickTicketConfiguration : IEntityTypeConfiguration<PickTicket>
{
    public void Configure(EntityTypeBuilder<PickTicket> builder)
    {
        // NoAction sets no cascade on the constraint, so deleting a ticket does not delete its
        // lines.
        builder.HasMany<PickTicketLine>(x => x.PickTicketLines)
            .WithOne(x => x.PickTicket).HasForeignKey(x => x.PickTicketId).OnDelete(DeleteBehavior.NoAction);
        builder.HasMany<Tag>(x => x.Tags)
            .WithMany()
            .UsingEntity<PickTicketTag>();
    }
}
