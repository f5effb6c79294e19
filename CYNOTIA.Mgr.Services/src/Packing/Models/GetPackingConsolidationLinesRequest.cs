/*
 * Value-type request for packing lines; only the user and device must be set.
 */
namespace CYNOTIA.Mgr.Services.Packing.Models;

public record struct GetPackingConsolidationLinesRequest
{
    /// <summary>
    /// Unlike the other members, UserId stays writable after initialization.
    /// </summary>
    public required int UserId { get; set; }
    public required int DeviceId { get; init; }
    public Guid? ConsolidationId { get; init; }
    public List<Guid>? PickTicketIds { get; init; }

    public int? CartId { get; init; }
    public int? CartCompartmentId { get; init; }

    public Action<int, Guid>? PrintToStationTrigger { get; init; }
}
