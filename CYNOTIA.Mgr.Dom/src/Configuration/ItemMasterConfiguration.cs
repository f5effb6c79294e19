/*
 * Maps the item master entity for EF Core: each item gets a unique Uid and a unique item number,
 * its own pricing and stats rows, links to locations, zones and tags, and fixed decimal precision
 * on its measures. EF Core calls Configure once while building the model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class ItemMasterConfiguration : IEntityTypeConfiguration<ItemMaster>
{
  public void Configure(EntityTypeBuilder<ItemMaster> builder)
  {

    builder.HasAlternateKey(x => x.Uid);

    // The database rejects a save that would give two items the same item number, and
    // IsClustered(false) tells SQL Server to build this index as non-clustered.
    builder.HasIndex(x => new
    {
      x.ItemNumber
    }).HasDatabaseName("UniqueItemNumber").IsUnique().IsClustered(false);

    // The foreign key ItemId sits on the pricing and stats rows, so each of those rows belongs to
    // exactly one item.
    builder.HasOne(x => x.PricingInfo).WithOne(x => x.Item).HasForeignKey<ItemMasterPricingInfo>(x => x.ItemId);
    builder.HasOne(x => x.Stats).WithOne(x => x.Item).HasForeignKey<ItemMasterStats>(x => x.ItemId);

    builder.HasOne(x => x.HomeLocation).WithMany(y => y.ItemsHomeTo);
    builder.HasMany(x => x.DedicatedLocations).WithMany(y => y.DedicatedItems);
    builder.HasOne(x => x.PreferredPutawayLocation).WithMany(y => y.ItemsPutawayPreferredFor);

    builder.HasOne(x => x.PutawayZone).WithMany(y => y.PutawayItems);

    builder.HasMany(x => x.Tags)
      .WithMany()
      .UsingEntity<ItemMasterTag>();

    builder.HasOne(x => x.ReplenishmentZone);

    // Precision 18 with scale 6 leaves 12 digits before the point and 6 after, so a value like
    // 123456789012.123456 fits.
    builder.Property(x => x.ItemWeight).HasPrecision(18, 6);
    builder.Property(x => x.ItemCube).HasPrecision(18, 6);
    builder.Property(x => x.UnitCost).HasPrecision(18, 6);
    builder.Property(x => x.Length).HasPrecision(18, 6);
    builder.Property(x => x.Width).HasPrecision(18, 6);
    builder.Property(x => x.Height).HasPrecision(18, 6);
    builder.Property(x => x.Value).HasPrecision(18, 6);
    builder.Property(x => x.ProductionLeadTimeDays).HasPrecision(18, 6);
    builder.Property(x => x.StandardYield).HasPrecision(18, 6);

  }
}
