/*
 * Maps UserZone for EF Core, giving Uid a unique alternate key so rows can be matched by it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class UserZoneConfiguration : IEntityTypeConfiguration<UserZone>
{
    public void Configure(EntityTypeBuilder<UserZone> builder)
    {
        builder.HasAlternateKey(x => x.Uid);
    }
}
