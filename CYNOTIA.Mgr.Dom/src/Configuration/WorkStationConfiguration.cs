/*
 * Maps assembly and packing stations into one WorkStations table, told apart by Type. It also sets
 * how each station relates to its facility, active user and locations, and what deletes do to
 * them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class WorkStationConfiguration : IEntityTypeConfiguration<WorkStation>
{
    public void Configure(EntityTypeBuilder<WorkStation> builder)
    {
        builder.ToTable("WorkStations")
            .HasDiscriminator(x => x.Type)
            .HasValue<AssemblyWorkStation>(WorkStationType.Assembly)
            .HasValue<PackingWorkStation>(WorkStationType.Packing);
        
        builder.Property(x => x.Name).HasMaxLength(450);
        // Restrict blocks deleting a facility or user while a station still references it, here
        // and on the next line.
        builder.HasOne(x => x.Facility).WithMany().HasForeignKey(x => x.FacilityId).OnDelete(DeleteBehavior.Restrict);
        builder.HasOne(x => x.ActiveUser).WithMany().HasForeignKey(x => x.ActiveUserId).OnDelete(DeleteBehavior.Restrict);
        // Deleting a station clears WorkStationId on its locations and keeps the locations.
        builder.HasMany(x => x.Locations).WithOne(x => x.WorkStation).HasForeignKey(x => x.WorkStationId).OnDelete(DeleteBehavior.SetNull);
    }
}
