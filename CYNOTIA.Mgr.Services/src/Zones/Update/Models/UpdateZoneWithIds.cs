namespace CYNOTIA.Mgr.Services.Zones.Update.Models;

/// <summary>
/// Identifies the facility by its identifier. Id names the zone in the list overload; the single
/// overload takes the zone id as its own argument.
/// </summary>
public class UpdateZoneWithIds : UpdateZoneBase
{
    public int Id { get; set; }
    public required Guid FacilityId { get; set; }
}
