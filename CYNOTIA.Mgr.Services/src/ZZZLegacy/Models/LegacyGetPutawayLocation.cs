/*
 * Input carrying user and item ids plus a location name that starts empty.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyGetPutawayLocation
{
    public LegacyGetPutawayLocation()
    {
        LocationName = string.Empty;
    }

    public int UserId { get; set; }
    public int ItemId { get; set; }
    public string LocationName { get; set; }
}
