namespace CYNOTIA.Mgr.Services.Locations.Models;

/// <summary>
/// One row of a location import; the facility and zones are given by name, and a row whose Name
/// already exists updates that location.
/// </summary>
public class ImportLocation : AddOrUpdateLocationBase
{
    public string? FacilityName { get; set; }
    public string? Zone { get; set; }
    public string? PutawayZone { get; set; }
}
