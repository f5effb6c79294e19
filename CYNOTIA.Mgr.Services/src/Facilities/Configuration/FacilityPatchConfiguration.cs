using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Facilities.Update.Models;

namespace CYNOTIA.Mgr.Services.Facilities.Configuration;

/// <summary>
/// The PatchFacility fields FacilityUpdateService.PatchAsync may copy onto the Facility; without a
/// configuration for this pair PatchApplier throws.
/// </summary>
internal class FacilityPatchConfiguration : IPatchConfiguration<PatchFacility, Facility>
{
    public void Configure(PatchConfigurationBuilder<PatchFacility, Facility> builder)
    {
        builder
            .AllowPatch(s => s.Name, e => e.Name)
            .AllowPatch(s => s.Description, e => e.Description)
            .AllowPatch(s => s.Type, e => e.Type)
            .AllowPatch(s => s.IsActive, e => e.IsActive);
    }
}
