using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking;

/// <summary>
/// Pure per-order rules for the tracker fact table.
/// No logging, no database access.
/// </summary>
internal static class TrackerFactRules
{
    // ====================================================================
    // LOCATION ZONE CONSTANTS
    // ====================================================================

    /// <summary>
    /// The sentinel name of the pick location that stands for an unknown
    /// location.
    /// </summary>
    internal const string UnknownLocationName = "UNKNOWN";

    /// <summary>
    /// Zone label for rows with no pick location at all.
    /// 
    /// This is not an error: the order has not reached allocation yet.
    /// </summary>
    internal const string NotAllocatedZoneLabel = "Not Allocated";

    /// <summary>
    /// Zone label for rows on the unknown location.
    /// </summary>
    internal const string UnknownZoneLabel = "Unknown";

    /// <summary>
    /// Zone label for a real, known location whose zone name is missing or blank.
    /// </summary>
    internal const string NoZoneLabel = "No Zone";

    // ====================================================================
    // ACTOR ATTRIBUTION LABELS
    // ====================================================================

    /// <summary>
    /// Label for rows with no assigned user.
    /// </summary>
    internal const string UnattributedUserLabel = "Unassigned";

    /// <summary>
    /// Label for rows where no device was found.
    /// </summary>
    internal const string UnattributedDeviceLabel = "No Device";

    // ====================================================================
    // BACKLOG GROUP CONSTANTS
    // ====================================================================

    /// <summary>
    /// Backlog group key for orders awaiting allocation.
    /// </summary>
    internal const string AwaitingAllocationBacklogKey = "awaiting-allocation";

    /// <summary>
    /// Backlog group key for orders waiting to be batched.
    /// </summary>
    internal const string WaitingToBeBatchedBacklogKey = "waiting-to-be-batched";

    /// <summary>
    /// Backlog group key for held orders.
    /// </summary>
    internal const string HeldBacklogKey = "held";

    // ====================================================================
    // ORDER URL
    // ====================================================================

    /// <summary>
    /// Builds the order edit URL.
    /// Work orders route to /WorkOrders/Edit, purchase orders get no URL,
    /// every other order type routes to /Orders/Edit.
    /// </summary>
    internal static string? OrderUrl(
        OrderType type,
        Guid orderId,
        string? deepLink = null)
    {
        // The deep link is only used for the default branch; work orders drop it and purchase
        // orders return null regardless.
        return type switch
        {
            OrderType.TransferOrder => null,

            OrderType.WorkOrder => $"/WorkOrders/Edit/{orderId}",

            _ => string.IsNullOrWhiteSpace(deepLink)
                ? $"/Orders/Edit/{orderId}"
                : $"/Orders/Edit/{orderId}?{deepLink}"
        };
    }

    // ====================================================================
    // ZONE LABEL
    // ====================================================================

    /// <summary>
    /// Maps an order detail's pick location to its zone label.
    /// 
    /// No pick location at all is not an error: it is the common
    /// allocation-backlog case and is labelled "Not Allocated".
    /// A detail pointing at the unknown location is labelled "Unknown".
    /// </summary>
    internal static string ZoneLabel(
        int? pickLocationId,
        string? locationName,
        string? zoneName)
    {
        // The null check runs first, so a row with no pick location reads "Not Allocated" even
        // when a location or zone name is also supplied.
        if (pickLocationId == null)
            return NotAllocatedZoneLabel;

        // The unknown location wins over its zone name; the match ignores case, so "unknown" and
        // "Unknown" both count.
        if (string.Equals(locationName, UnknownLocationName, StringComparison.OrdinalIgnoreCase))
            return UnknownZoneLabel;

        // Null, empty and whitespace-only zone names all collapse to "No Zone"; any other name is
        // returned exactly as given.
        return string.IsNullOrWhiteSpace(zoneName)
            ? NoZoneLabel
            : zoneName;
    }

    // ====================================================================
    // PROGRESS
    // ====================================================================

    /// <summary>
    /// Units still outstanding after work and shorts.
    /// Delegates to the shared progress rule.
    /// </summary>
    internal static int UnitsOutsideFilter(int unitsRequired, int unitsDone, int unitsShorted)
        => TrackerProgress.Remaining(unitsRequired, unitsDone, unitsShorted);
}
