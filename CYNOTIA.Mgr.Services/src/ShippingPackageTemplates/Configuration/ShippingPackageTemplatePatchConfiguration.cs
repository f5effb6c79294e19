/*
 * Registers the patchable properties of a ShippingPackageTemplate for the patch builder. Each
 * AllowPatch call pairs a PatchShippingPackageTemplate property with the entity property it is
 * written to, and every pair here uses the same name: name, package code, type, the three
 * dimensions, package weight, UPC, sequence and the default flag.
 */
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ShippingPackageTemplates.Models;

namespace CYNOTIA.Mgr.Services.ShippingPackageTemplates.Configuration;

internal class ShippingPackageTemplatePatchConfiguration
    : IPatchConfiguration<PatchShippingPackageTemplate, ShippingPackageTemplate>
{
    public void Configure(
        PatchConfigurationBuilder<PatchShippingPackageTemplate, ShippingPackageTemplate> builder)
    {
        builder
            .AllowPatch(s => s.Name, e => e.Name)
            .AllowPatch(s => s.PackageCode, e => e.PackageCode)
            .AllowPatch(s => s.ShippingPackageType, e => e.ShippingPackageType)
            .AllowPatch(s => s.Length, e => e.Length)
            .AllowPatch(s => s.Width, e => e.Width)
            .AllowPatch(s => s.Height, e => e.Height)
            .AllowPatch(s => s.PackageWeight, e => e.PackageWeight)
            .AllowPatch(s => s.Upc, e => e.Upc)
            .AllowPatch(s => s.Sequence, e => e.Sequence)
            .AllowPatch(s => s.IsDefault, e => e.IsDefault);
    }
}
