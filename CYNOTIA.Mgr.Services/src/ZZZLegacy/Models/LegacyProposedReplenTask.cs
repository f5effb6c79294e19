/*
 * Holds one proposed replenishment for an item: its home location and replenish zone, min and max
 * levels, open order, available, buffered and backstock quantities, the needed quantity, priority,
 * and a recommended location plus other suggested ones.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyProposedReplenTask
{
    /// <summary>
    /// ItemNumber, RecommendedLocation and the id list start empty, while ItemDescription,
    /// HomeLocation, ReplenZone and SuggestedLocations start null.
    /// </summary>
    public LegacyProposedReplenTask()
    {
        SuggestedLocationIdList = Array.Empty<int>();
        ItemNumber = string.Empty;
        RecommendedLocation = string.Empty;
    }
    
    public Int32 Id { get; set; }
    public String ItemNumber { get; set; }
    public String ItemDescription { get; set; }
    public ReplenInventoryNeedCalculationType TaskType { get; set; } 
    public Int32? HomeLocationId { get; set; }
    public String HomeLocation { get; set; }
    public Int32? ReplenZoneId { get; set; }
    public String ReplenZone { get; set; }
    public Int32 MinQty { get; set; }
    public Int32 MaxQty { get; set; }
    public Int32 OpenOrderQty { get; set; }
    public Int32 AvailableQty { get; set; }
    public Int32 BufferedQty { get; set; }
    public Int32 BackstockQty { get; set; }
    public Int32 NeededQty { get; set; }
    public Int32 Priority { get; set; }
    public Int32 RecommendedLocationId { get; set; }
    public String RecommendedLocation { get; set; }
    public String SuggestedLocations { get; set; }
    public IEnumerable<Int32> SuggestedLocationIdList { get; set; }
}
