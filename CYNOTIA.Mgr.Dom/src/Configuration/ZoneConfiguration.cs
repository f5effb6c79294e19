/*
 * Gives Zone a unique Uid alternate key and a many-to-many Tags collection whose join rows are
 * ZoneTag entities, configured in ZoneTagConfiguration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class ZoneConfiguration : IEntityTypeConfiguration<Zone>
{
    public void Configure(EntityTypeBuilder<Zone> builder)
    {
        builder.HasAlternateKey(x => x.Uid);

        builder.HasMany(x => x.Tags).WithMany().UsingEntity<ZoneTag>();
    }
}
