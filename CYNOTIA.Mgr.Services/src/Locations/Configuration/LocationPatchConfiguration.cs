/*
 * Registers which PatchLocation properties may be copied onto a Location, pairing each request
 * property with the entity property it writes.
 */
using CYNOTIA.Cmn.Services.Patching.Builders;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Locations.Update.Models;

namespace CYNOTIA.Mgr.Services.Locations.Configuration;

/// <summary>
/// The location fields a patch may set; the facility and zones are changed by a full update only.
/// </summary>
internal class LocationPatchConfiguration : IPatchConfiguration<PatchLocation, Location>
{
    public void Configure(PatchConfigurationBuilder<PatchLocation, Location> builder)
    {
        // LocationType maps to LocType and LocationSize maps to Size. Aisle, Row, Bay, Tier and
        // Slot are not listed, so a patch can't move a location in the grid. LocationUpdateService
        // checks Name uniqueness before this mapping is applied.
        builder
            .AllowPatch(s => s.Name, e => e.Name)
            .AllowPatch(s => s.DisplayName, e => e.DisplayName)
            .AllowPatch(s => s.LocationType, e => e.LocType)
            .AllowPatch(s => s.PickSequence, e => e.PickSequence)
            .AllowPatch(s => s.AllocationSequence, e => e.AllocationSequence)
            .AllowPatch(s => s.PutawaySequence, e => e.PutawaySequence)
            .AllowPatch(s => s.MultipleItems, e => e.MultipleItems)
            .AllowPatch(s => s.AllowMultipleLots, e => e.AllowMultipleLots)
            .AllowPatch(s => s.PickLast, e => e.PickLast)
            .AllowPatch(s => s.LocationSize, e => e.Size)
            .AllowPatch(s => s.Group, e => e.Group)
            .AllowPatch(s => s.CustomField1, e => e.CustomField1)
            .AllowPatch(s => s.CustomField2, e => e.CustomField2)
            .AllowPatch(s => s.CustomField3, e => e.CustomField3)
            .AllowPatch(s => s.CustomField4, e => e.CustomField4)
            .AllowPatch(s => s.CustomField5, e => e.CustomField5);
    }
}
