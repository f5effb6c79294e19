/*
 * Indexes transition attempts by Status and caps Notes at 4000 characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class OrderManagementTransitionAttemptConfiguration : IEntityTypeConfiguration<OrderManagementTransitionAttempt>
{
    public void Configure(EntityTypeBuilder<OrderManagementTransitionAttempt> builder)
    {
        // The index is nonclustered and not unique, so many attempts may share a status.
        builder.HasIndex(x => x.Status).IsClustered(false);
        builder.Property(x => x.Notes).HasMaxLength(4000);
    }
}
