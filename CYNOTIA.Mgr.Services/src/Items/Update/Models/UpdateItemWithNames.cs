/*
 * Extends the base update model with the same references as the id form, given as names instead,
 * each of which may be null.
 */
namespace CYNOTIA.Mgr.Services.Items.Update.Models;

public class UpdateItemWithNames : UpdateItemBase
{
    public UpdateItemWithNames()
    {
        // Starts as an empty sequence, so it is never null on a new instance.
        DedicatedLocations = [];
    }

    public string? HomeLocation { get; set; }

    public string? PreferredPutawayLocation { get; set; }

    public string? PutawayZone { get; set; }

    public string? ReplenishmentZone { get; set; }

    public string? Client { get; set; }

    public IEnumerable<string> DedicatedLocations { get; set; }
}
