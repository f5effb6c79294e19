using CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;

namespace CYNOTIA.Mgr.Services.Abst.OrderArchives;

/// <summary>
/// Details about an order which has been archived.
/// </summary>
public sealed record ArchivedOrder
{
    /// <summary>
    /// The outbound order number.
    /// </summary>
    public required string OrderNumber { get; init; }

    /// <summary>
    /// The reason why the order was archived.
    /// </summary>
    public required SalesOrderArchiveReason Reason { get; init; }

    /// <summary>
    /// The timestamp (in UTC) when the order was archived.
    /// </summary>
    public required DateTime ArchivedUtc { get; init; }
}
