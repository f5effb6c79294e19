/*
 * Configures EF Core's mapping of Location: Uid becomes an alternate key, and the putaway zone and
 * home order details are paired with their inverse navigations.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class LocationConfiguration : IEntityTypeConfiguration<Location>
{
    public void Configure(EntityTypeBuilder<Location> builder)
    {
        builder.HasAlternateKey(x => x.Uid);
            
        // No two locations can share a Name; the unique index is named UniqueName in the database.
        builder.HasIndex(x => new { Name = x.Name }).IsUnique().HasDatabaseName("UniqueName").IsClustered(false);
            
        builder.HasOne<Zone>(x => x.PutawayZone)
            .WithMany(y => y.PutawayLocations);
            
        builder.HasMany<OrderDetail>(x => x.HomeOrderDetails)
            .WithOne(y => y.HomeLocation);
    }
}
