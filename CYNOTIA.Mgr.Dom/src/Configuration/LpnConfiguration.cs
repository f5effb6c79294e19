/*
 * Stores five LPN subtypes in one Lpns table, telling them apart by the Type column. It also sets
 * the rules for the LPN number, notes, parent-child nesting and current location.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Configuration;

internal class LpnConfiguration : IEntityTypeConfiguration<Lpn>
{
    public void Configure(EntityTypeBuilder<Lpn> builder)
    {
        builder.ToTable("Lpns")
            .HasDiscriminator(x => x.Type)
            .HasValue<ToteLpn>(LpnType.Tote)
            .HasValue<CartLpn>(LpnType.Cart)
            .HasValue<CompartmentLpn>(LpnType.Compartment)
            .HasValue<PalletLpn>(LpnType.Pallet)
            .HasValue<ParcelLpn>(LpnType.Parcel);

        builder.Property(x => x.LpnNumber).HasMaxLength(250).IsRequired();
        // All subtypes share one table, so an LPN number is unique across every kind of LPN.
        builder.HasIndex(x => x.LpnNumber).IsUnique().IsClustered(false);
        builder.Property(x => x.Notes).HasMaxLength(1000);

        // Restrict blocks deleting an LPN that still has child LPNs. A null ParentLpnId marks a
        // top-level LPN.
        builder.HasOne<Lpn>(x => x.ParentLpn)
            .WithMany(x => x.ChildLpns)
            .HasForeignKey(x => x.ParentLpnId)
            .OnDelete(DeleteBehavior.Restrict).IsRequired(false);
        // Deleting a location keeps its LPNs and clears their CurrentLocationId.
        builder.HasOne<Location>(x => x.CurrentLocation)
            .WithMany(x => x.Lpns)
            .HasForeignKey(x => x.CurrentLocationId)
            .OnDelete(DeleteBehavior.SetNull).IsRequired(false);
    }
}
