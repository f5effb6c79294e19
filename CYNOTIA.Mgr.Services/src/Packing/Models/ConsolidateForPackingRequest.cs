namespace CYNOTIA.Mgr.Services.Packing.Models;

/// <summary>
///     Request to consolidate pick tickets for a packing batch.
/// </summary>
public record struct ConsolidateForPackingRequest
{
    /// <summary>User performing the packing operation</summary>
    public required int UserId { get; init; }

    /// <summary>Device used for packing</summary>
    public required int DeviceId { get; init; }

    /// <summary>Existing consolidation IDs to include in batch</summary>
    public List<Guid>? ConsolidationIds { get; init; }

    /// <summary>Pick ticket IDs to consolidate (for scan mode)</summary>
    public List<Guid>? PickTicketIds { get; init; }

    /// <summary>Cart ID for manual packing mode</summary>
    public int? CartId { get; init; }

    /// <summary>Cart compartment ID for manual packing mode</summary>
    public int? CartCompartmentId { get; init; }

    /// <summary>
    /// Invoked with an int and a consolidation Guid; null means no print trigger is raised.
    /// </summary>
    public Action<int, Guid>? PrintToStationTrigger { get; init; }
}
