/*
 * Extends the base update model with home location, putaway, zone and client references given as
 * numeric ids, each of which may be null.
 */
namespace CYNOTIA.Mgr.Services.Items.Update.Models;

public class UpdateItemWithIds : UpdateItemBase
{
    public UpdateItemWithIds()
    {
        // Starts as an empty sequence, so it is never null on a new instance.
        DedicatedLocationIds = [];
    }

    public int? HomeLocationId { get; set; }

    public int? PreferredPutawayLocationId { get; set; }

    public int? PutawayZoneId { get; set; }

    public int? ReplenishmentZoneId { get; set; }

    public int? ClientId { get; set; }

    public IEnumerable<int> DedicatedLocationIds { get; set; }
}
