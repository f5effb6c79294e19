/*
 * Request with user, location and item ids, all ints defaulting to 0.
 */
namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class GetSuggestedPutawayLocations
{
    public int UserId { get; set; }

    public int LocationId { get; set; }

    public int ItemId { get; set; }
}
