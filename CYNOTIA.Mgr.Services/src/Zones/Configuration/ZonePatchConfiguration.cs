/*
 * Registers four PatchZone-to-Zone property pairs with the patch builder: name, sequence, the
 * replenishment flag and the full-order flag. Each pair maps a PatchZone property onto the Zone
 * property of the same name.
 */
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Zones.Update.Models;

namespace CYNOTIA.Mgr.Services.Zones.Configuration;

internal class ZonePatchConfiguration : IPatchConfiguration<PatchZone, Zone>
{
    public void Configure(PatchConfigurationBuilder<PatchZone, Zone> builder)
    {
        builder
            .AllowPatch(s => s.Name, e => e.Name)
            .AllowPatch(s => s.Sequence, e => e.Sequence)
            .AllowPatch(s => s.EnableReplenishment, e => e.EnableReplenishment)
            .AllowPatch(s => s.FullOrderZone, e => e.FullOrderZone);
    }
}
