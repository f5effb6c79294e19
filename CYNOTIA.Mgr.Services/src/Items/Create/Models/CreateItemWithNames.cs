/*
 * Creation request that gives the home location, zones, client and dedicated locations as strings
 * instead of ids.
 */
namespace CYNOTIA.Mgr.Services.Items.Create.Models;

public class CreateItemWithNames : CreateItemBase
{
    /// <summary>
    /// Only DedicatedLocations gets a default here, so the other string properties start null.
    /// </summary>
    public CreateItemWithNames() => DedicatedLocations = Array.Empty<string>();
    public string HomeLocation { get; set; }
    public string PutawayZone { get; set; }
    public string ReplenishmentZone { get; set; }
    public string Client { get; set; }
    public IEnumerable<string> DedicatedLocations { get; set; }
}
