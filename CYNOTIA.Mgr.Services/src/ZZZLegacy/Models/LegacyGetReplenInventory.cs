/*
 * Carries a single location name, empty by default.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyGetReplenInventory
{
    public LegacyGetReplenInventory()
    {
        LocationName = string.Empty;
    }

    public string LocationName { get; set; }
}
