/*
 * Maps the link rows between pick tickets and tags. Cascading deletes remove these rows when
 * either the ticket or the tag is deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class PickTicketTagConfiguration : IEntityTypeConfiguration<PickTicketTag>
{
    public void Configure(EntityTypeBuilder<PickTicketTag> builder)
    {
        builder.HasOne<PickTicket>(x => x.PickTicket)
            .WithMany()
            .HasForeignKey(x => x.PickTicketId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasOne<Tag>(x => x.Tag)
            .WithMany()
            .HasForeignKey(x => x.TagId)
            .OnDelete(DeleteBehavior.Cascade);

        // The composite unique index stops the same tag being attached twice to one pick ticket.
        // For example, saving a second row with PickTicketId 5 and TagId 9 fails.
        builder.HasIndex(x => new { x.PickTicketId, x.TagId }).IsClustered(false).IsUnique(true);
    }
}
