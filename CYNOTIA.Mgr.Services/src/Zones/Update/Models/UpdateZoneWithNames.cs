namespace CYNOTIA.Mgr.Services.Zones.Update.Models;

/// <summary>
/// Identifies the facility by name. In the list overload a zone is found by Name within
/// FacilityName; the single overload takes the zone and facility names as its own arguments.
/// </summary>
public class UpdateZoneWithNames : UpdateZoneBase
{
    public required string FacilityName { get; set; }
}
