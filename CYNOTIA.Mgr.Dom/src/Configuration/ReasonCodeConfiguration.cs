/*
 * Configures ReasonCode: Uid is an alternate key, Code is capped at 100 characters, and Code gets
 * a named non-clustered index.
 */
using CYNOTIA.Mgr.Dom.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace CYNOTIA.Mgr.Dom.Configuration
{
    internal class ReasonCodeConfiguration : IEntityTypeConfiguration<ReasonCode>
    {
        public void Configure(EntityTypeBuilder<ReasonCode> builder)
        {
            // Uid becomes unique and can be the target of foreign keys from other entities.
            builder.HasAlternateKey(x => x.Uid);

            builder
                .Property(x => x.Code)
                .HasMaxLength(100);

            // The index is not unique, so two reason codes may share a Code.
            builder
                .HasIndex(x => new { x.Code })
                .HasDatabaseName("ReasonCodes_Code")
                .IsClustered(false);
        }
    }
}
