/*
 * Input carrying user, location and item ids.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyGetSuggestedPutawayLocations
{
    public int UserId { get; set; }
    public int LocationId { get; set; }
    public int ItemId { get; set; }
}
