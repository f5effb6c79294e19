using CYNOTIA.Mgr.Services.Locations.Models;

namespace CYNOTIA.Mgr.Services.Locations.Create.Models;

/// <summary>
/// Identifies the facility and zones by their identifiers; each may be left null.
/// </summary>
public class CreateLocationWithIds : AddOrUpdateLocationBase
{
    public Guid? FacilityId { get; set; }
    public int? ZoneId { get; set; }
    public int? PutawayZoneId { get; set; }
}
