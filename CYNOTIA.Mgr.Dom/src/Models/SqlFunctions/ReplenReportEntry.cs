/*
 * Holds one row of a replenishment report as a plain property bag: quantities for an item, its
 * priority, and its suggested locations in three forms.
 */
namespace CYNOTIA.Mgr.Dom.Models.SqlFunctions;

public class ReplenReportEntry
{
    public ReplenReportEntry()
    {
        // Starting with an empty list lets callers add ids without a null check; the raw
        // SuggestedLocationIds text is not parsed into it here.
        SuggestedLocationIdList = new List<int>(); // Initialize the list
    }
    public int Id { get; set; }
    public string ItemNumber { get; set; }
    public string? ItemDescription { get; set; }
    public string? HomeLocationId { get; set; }
    public string ItemZone { get; set; }
    public int MinQty { get; set; }
    public int MaxQty { get; set; }
    public int OpenOrderQty { get; set; }
    public int PickfaceQty { get; set; }
    public int BackstockQty { get; set; }
    public int QueuedQty { get; set; }
    public int NeededQty { get; set; }
    public int SuggestedReplenQty { get; set; }
    public int Priority { get; set; }
    public string SuggestedLocations { get; set; }        // Display format
    public string? SuggestedLocationIds { get; set; }      // Raw DB format "12,45,67"
    public List<int> SuggestedLocationIdList { get; set; }  // For selection

    // Fields for storing the recommended location and its ID
    public string RecommendedLocation { get; set; }
    /// <summary>
    /// Nothing in this class keeps this id in step with RecommendedLocation.
    /// </summary>
    public int RecommendedLocationId { get; set; }
}
