/*
 * Limits Tag.Value to 200 characters and makes it unique, so each tag text exists only once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration
{
    internal class TagConfiguration : IEntityTypeConfiguration<Tag>
    {
        public void Configure(EntityTypeBuilder<Tag> builder)
        {
            builder.Property(x => x.Value)
                .HasMaxLength(200);

            // Inserting a second Tag with an existing Value fails with a unique-index violation.
            builder.HasIndex(x => x.Value)
                .IsUnique()
                .IsClustered(false);
        }
    }
}
