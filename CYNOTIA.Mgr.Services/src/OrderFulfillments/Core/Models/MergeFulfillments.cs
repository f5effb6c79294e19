namespace CYNOTIA.Mgr.Services.OrderFulfillments.Core.Models;

/// <summary>
/// Written for IOrderFulfillmentService (not shipped): the source fulfillment is absorbed by the
/// destination; both must belong to the same order.
/// </summary>
public class MergeFulfillmentsWithIds
{
    public required Guid SourceId { get; init; }
    public required Guid DestinationId { get; init; }
}

/// <summary>
/// Written for IOrderFulfillmentService (not shipped): fulfillments by their fulfillment numbers.
/// </summary>
public class MergeFulfillmentsWithNames
{
    public required string SourceFulfillmentNumber { get; init; }
    public required string DestinationFulfillmentNumber { get; init; }
}
