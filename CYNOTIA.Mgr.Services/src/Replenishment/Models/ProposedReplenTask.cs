/*
 * One planner suggestion: item, calculation type, home location and zone, min and max levels,
 * open-order, available, buffered, backstock and needed quantities, priority, and the recommended
 * and suggested locations. Suggestions come both as text and as an id list. There are no JSON
 * names, so keys follow the property names.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class ProposedReplenTask
{
    /// <summary>
    /// Only these three members get defaults. ItemDescription, HomeLocation, ReplenZone and
    /// SuggestedLocations are not set here.
    /// </summary>
    public ProposedReplenTask()
    {
        ItemNumber = string.Empty;
        RecommendedLocation = string.Empty;
        SuggestedLocationIdList = [];
    }

    public int Id { get; set; }

    public string ItemNumber { get; set; }

    public string ItemDescription { get; set; }

    public ReplenInventoryNeedCalculationType TaskType { get; set; }

    public int? HomeLocationId { get; set; }

    public string HomeLocation { get; set; }

    public int? ReplenZoneId { get; set; }

    public string ReplenZone { get; set; }

    public int MinQuantity { get; set; }

    public int MaxQuantity { get; set; }

    public int OpenOrderQuantity { get; set; }

    public int AvailableQuantity { get; set; }

    public int BufferedQuantity { get; set; }

    public int BackstockQuantity { get; set; }

    public int NeededQuantity { get; set; }

    public int Priority { get; set; }

    public int RecommendedLocationId { get; set; }

    public string RecommendedLocation { get; set; }

    public string SuggestedLocations { get; set; }

    public IEnumerable<int> SuggestedLocationIdList { get; set; }
}
