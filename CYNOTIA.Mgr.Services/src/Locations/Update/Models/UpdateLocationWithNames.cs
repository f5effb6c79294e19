using CYNOTIA.Mgr.Services.Locations.Models;

namespace CYNOTIA.Mgr.Services.Locations.Update.Models;

/// <summary>
/// Full update with the facility and zones given by name; a null clears the link.
/// </summary>
public class UpdateLocationWithNames : AddOrUpdateLocationBase
{
    public string? FacilityName { get; set; }
    public string? ZoneName { get; set; }
    public string? PutawayZoneName { get; set; }
}
