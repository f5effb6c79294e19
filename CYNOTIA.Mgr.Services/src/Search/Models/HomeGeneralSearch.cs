using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Location.Models;
using CYNOTIA.Mgr.Services.Search.Models.Enums;

namespace CYNOTIA.Mgr.Services.Search.Models
{
    /// <summary>
    /// Response from performing a general search in the home dashboard
    /// </summary>
    public class HomeGeneralSearchResponse
    {
        /// <summary>
        /// Says which one of the following properties is filled; expect the others to be null.
        /// </summary>
        public GeneralSearchType SearchType { get; set; }
        public HomeGeneralSearchResponseCart Cart { get; set; }
        public HomeGeneralSearchResponseItem Item { get; set; }
        public HomeGeneralSearchResponseLocation Location { get; set; }
        public HomeGeneralSearchResponseOrder Order { get; set; }
        /// <summary>
        /// Set when the text matches both an alias and a UPC, so the caller has to choose.
        /// </summary>
        public HomeGeneralSearchResponseMultipleAliases MultipleAliases { get; set; }
        public HomeGeneralSearchResponseMultipleItems MultipleItems { get; set; }
    }

    /// <summary>
    /// Used when the search could by alias or UPC
    /// </summary>
    public class HomeGeneralSearchResponseMultipleAliases
    {
        public int? AliasItemId { get; set; }
        public int? UpcItemId { get; set; }
    }

    /// <summary>
    /// Used for name-based item searches, which may match many items.
    /// </summary>
    public class HomeGeneralSearchResponseMultipleItems
    {
        /// <summary>
        /// Initialised empty, so the list itself is never null on a new instance.
        /// </summary>
        public List<int> ItemIds { get; set; } = [];
        /// <summary>
        /// Wall-clock time spent in the name-search query before mapping the rows
        /// to the response DTO. Null when the branch didn't run a measured query.
        /// </summary>
        public long? QueryElapsedMs { get; set; }
        /// <summary>
        /// True when the returned ItemIds list was trimmed by the search page cap.
        /// </summary>
        public bool? PageCapReached { get; set; }
    }
    
    
    /// <summary>
    /// Response from performing a general search in the home dashboard.
    /// </summary>
    public class HomeGeneralSearchResponseItem
    {
        public int ItemId { get; set; }
    }
    
    /// <summary>
    /// Response from performing a general search in the home dashboard.
    /// </summary>
    public class HomeGeneralSearchResponseOrder
    {
        public Guid OrderId { get; set; }
    }

    /// <summary>
    /// Response from performing a general search in the home dashboard.
    /// </summary>
    public class HomeGeneralSearchResponseCart
    {
        public int CartId { get; set; }
        /// <summary>
        /// These lists have no initialiser and may be null.
        /// </summary>
        public List<InvLocItem> Items { get; set; }
        public List<InvLocOrder> Orders { get; set; }
        public List<Abst.SystemTriggers.InventoryCycleCount> CycleCounts { get; set; }
    }
    
    /// <summary>
    /// Response from performing a general search in the home dashboard.
    /// </summary>
    public class HomeGeneralSearchResponseLocation
    {
        /// <summary>
        /// Nullable even though Location is also returned, so a result may come back without an id.
        /// </summary>
        public int? LocationId { get; set; }
        public InvLoc Location { get; set; }
        public List<InvLocItem> Items { get; set; }
        public List<InvLocCart> Carts { get; set; }
        public List<Abst.SystemTriggers.InventoryCycleCount> CycleCounts { get; set; }
    }
}
