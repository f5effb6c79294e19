/*
 * Zone creation input that names its facility by Guid.
 */
namespace CYNOTIA.Mgr.Services.Zones.Create.Models;

public class CreateZoneWithIds : CreateZoneBase
{
    public required Guid FacilityId { get; set; }
}
