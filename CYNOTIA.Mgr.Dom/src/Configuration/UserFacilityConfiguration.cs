/*
 * Maps UserFacility as the link between users and facilities. Each row ties one User to one
 * Facility, both ends reach it through UserFacilities, and the row is deleted when either end is
 * deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Configuration
{
    internal class UserFacilityConfiguration : IEntityTypeConfiguration<UserFacility>
    {
        public void Configure(EntityTypeBuilder<UserFacility> builder)
        {
            // The unique (UserId, FacilityId) index lets a user be assigned to a given facility
            // only once.
            builder
                .HasIndex(x => new { x.UserId, x.FacilityId })
                .IsUnique()
                .IsClustered(false);

            // Cascade on both foreign keys means that deleting a user or a facility removes its
            // assignment rows too.
            builder
                .HasOne(x => x.User)
                .WithMany(x => x.UserFacilities)
                .HasForeignKey(x => x.UserId)
                .OnDelete(DeleteBehavior.Cascade);

            builder
                .HasOne(x => x.Facility)
                .WithMany(x => x.UserFacilities)
                .HasForeignKey(x => x.FacilityId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
