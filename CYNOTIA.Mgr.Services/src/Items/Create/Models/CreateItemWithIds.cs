/*
 * Creation request that refers to the home location, zones and client by optional integer ids.
 */
namespace CYNOTIA.Mgr.Services.Items.Create.Models;

public class CreateItemWithIds : CreateItemBase
{
    /// <summary>
    /// Dedicated location ids start as an empty array rather than null.
    /// </summary>
    public CreateItemWithIds() => DedicatedLocationIds = Array.Empty<int>();
    public int? HomeLocationId { get; set; }
    public int? PutawayZoneId { get; set; }
    public int? ReplenishmentZoneId { get; set; }
    public int? ClientId { get; set; }
    public IEnumerable<int> DedicatedLocationIds { get; set; }
}
