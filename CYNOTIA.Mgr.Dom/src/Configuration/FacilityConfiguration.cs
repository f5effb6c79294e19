/*
 * Maps the Facility entity for EF Core: a required name of up to 200 characters kept distinct by a
 * nonclustered unique index, an optional description, and seven one-to-many links whose foreign
 * keys on the child tables point back at the facility.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
namespace CYNOTIA.Mgr.Dom.Configuration;

internal class FacilityConfiguration : IEntityTypeConfiguration<Facility>
{
  public void Configure(EntityTypeBuilder<Facility> builder)
  {
    builder.Property(x => x.Name).HasMaxLength(200).IsRequired();
    builder.HasIndex(x => x.Name).IsClustered(false).IsUnique();
    builder.Property(x => x.Description).HasMaxLength(500);

    // Deleting a facility keeps its locations and sets their FacilityId to null; zones, print
    // agents, automation devices and active users below are handled the same way.
    builder.HasMany(x => x.Locations)
      .WithOne(x => x.Facility)
      .HasForeignKey(x => x.FacilityId)
      .OnDelete(DeleteBehavior.SetNull);

    builder.HasMany(x => x.Zones)
      .WithOne(x => x.Facility)
      .HasForeignKey(x => x.FacilityId)
      .OnDelete(DeleteBehavior.SetNull);

    builder.HasMany(x => x.PrintAgents)
      .WithOne(x => x.Facility)
      .HasForeignKey(x => x.FacilityId)
      .OnDelete(DeleteBehavior.SetNull);

    // Print stations and LPNs get no referential action, so the database rejects deleting a
    // facility that any of them still references.
    builder.HasMany(x => x.PrintStations)
      .WithOne(x => x.Facility)
      .HasForeignKey(x => x.FacilityId)
      .OnDelete(DeleteBehavior.NoAction);

    builder.HasMany(x => x.AutomationDevices)
      .WithOne(x => x.Facility)
      .HasForeignKey(x => x.FacilityId)
      .OnDelete(DeleteBehavior.SetNull);

    builder.HasMany(x => x.Lpns)
      .WithOne(x => x.CurrentFacility)
      .HasForeignKey(x => x.CurrentFacilityId)
      .OnDelete(DeleteBehavior.NoAction);

    builder.HasMany(x => x.ActiveUsers)
      .WithOne(x => x.CurrentFacility)
      .HasForeignKey(x => x.CurrentFacilityId)
      .OnDelete(DeleteBehavior.SetNull);
  }
}
