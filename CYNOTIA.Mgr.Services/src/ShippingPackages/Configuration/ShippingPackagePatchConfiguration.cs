/*
 * Pairs each patchable PatchShippingPackage property with the ShippingPackage property it is
 * written to. Label, the three dimensions, device, user, weight unit and tracking number map by
 * the same name, while Weight maps to NetWeight; TareWeight has no entry in this chain.
 */
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ShippingPackages.Models;

namespace CYNOTIA.Mgr.Services.ShippingPackages.Configuration;

internal class ShippingPackagePatchConfiguration
    : IPatchConfiguration<PatchShippingPackage, ShippingPackage>
{
    public void Configure(
        PatchConfigurationBuilder<PatchShippingPackage, ShippingPackage> builder)
    {
        builder
            .AllowPatch(s => s.Label, e => e.Label)
            .AllowPatch(s => s.Length, e => e.Length)
            .AllowPatch(s => s.Width, e => e.Width)
            .AllowPatch(s => s.Height, e => e.Height)
            .AllowPatch(s => s.Device, e => e.Device)
            .AllowPatch(s => s.User, e => e.User)
            .AllowPatch(s => s.Weight, e => e.NetWeight)
            .AllowPatch(s => s.WeightUnit, e => e.WeightUnit)
            .AllowPatch(s => s.TrackingNumber, e => e.TrackingNumber);
    }
}
