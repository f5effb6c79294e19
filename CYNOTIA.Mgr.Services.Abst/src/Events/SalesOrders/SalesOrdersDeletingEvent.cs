using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;

// Published for a bulk delete of sales orders.
// Listeners can use Snapshots to enqueue work that needs the order data (e.g. rendering
// an archive document). Archive tells consumers whether the data is to be preserved.
public sealed record SalesOrdersDeletingEvent(
    IReadOnlyList<SalesOrderArchiveSnapshot> Snapshots,
    SalesOrderArchiveReason Reason,
    bool Archive) : INotification;

// Minimum-field snapshot of a sales order used by archive consumers, so the data
// stays available after the rows themselves are gone.
public sealed class SalesOrderArchiveSnapshot
{
    public Guid OrderId { get; init; }
    /// <summary>
    /// Defaults to empty rather than null, so consumers can read it without a null check.
    /// </summary>
    public string OrderNumber { get; init; } = string.Empty;
    public string? SourceId { get; init; }
    public string SourceSystem { get; init; }
    public int TotalLines { get; init; }
    public int TotalQuantity { get; init; }
    /// <summary>
    /// Each stage time is nullable; a null means no time is recorded for that stage.
    /// </summary>
    public DateTime? PlacedUtc { get; init; }
    public DateTime? InProgressUtc { get; init; }
    public DateTime? CompletedUtc { get; init; }
}
