/*
 * Configures User with Uid as an alternate key, a 250-character UserName, and a named
 * non-clustered index on UserName.
 */
using CYNOTIA.Mgr.Dom.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace CYNOTIA.Mgr.Dom.Configuration
{
    internal class UserConfiguration : IEntityTypeConfiguration<User>
    {
        public void Configure(EntityTypeBuilder<User> builder)
        {
            builder.HasAlternateKey(x => x.Uid);

            builder
                .Property(x => x.UserName)
                .HasMaxLength(250);

            // The index is not unique, so the database itself allows two users with the same
            // UserName.
            builder
                .HasIndex(x => new { x.UserName })
                .HasDatabaseName("Users_UserName")
                .IsClustered(false);
        }
    }
}
