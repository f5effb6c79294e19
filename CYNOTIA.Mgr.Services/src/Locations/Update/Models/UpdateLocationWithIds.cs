using CYNOTIA.Mgr.Services.Locations.Models;

namespace CYNOTIA.Mgr.Services.Locations.Update.Models;

/// <summary>
/// Full update with the facility and zones given by identifier; a null clears the link.
/// </summary>
public class UpdateLocationWithIds : AddOrUpdateLocationBase
{
    public Guid? FacilityId { get; set; }
    public int? ZoneId { get; set; }
    public int? PutawayZoneId { get; set; }
}
