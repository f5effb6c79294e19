/*
 * Zone creation input that names its facility by a name string.
 */
namespace CYNOTIA.Mgr.Services.Zones.Create.Models;

public class CreateZoneWithNames : CreateZoneBase
{
    public required string FacilityName { get; set; }
}
