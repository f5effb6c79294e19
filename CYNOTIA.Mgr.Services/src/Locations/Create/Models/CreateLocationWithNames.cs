using CYNOTIA.Mgr.Services.Locations.Models;

namespace CYNOTIA.Mgr.Services.Locations.Create.Models;

/// <summary>
/// Identifies the facility and zones by name; zones are looked up within the facility.
/// </summary>
public class CreateLocationWithNames : AddOrUpdateLocationBase
{
    public string? FacilityName { get; set; }
    public string? ZoneName { get; set; }
    public string? PutawayZoneName { get; set; }
}
