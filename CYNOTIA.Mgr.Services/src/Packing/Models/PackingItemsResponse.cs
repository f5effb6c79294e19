/*
 * Top-level packing payload for a batch, holding batch and print station details plus three lists:
 * consolidations, pack-one orders and pick tickets.
 */
namespace CYNOTIA.Mgr.Services.Packing.Models;

public class PackingItemsResponse()
{
    public Guid? BatchId { get; set; }
    public string? BatchNumber { get; set; }
    public bool IsSingleSku { get; set; }
    public bool IsPackOneBatch { get; set; }
    public int? PrintStationId { get; set; }
    public string? PrintStationName { get; set; }
    /// <summary>
    /// Each list starts empty, so a list that is never filled still serializes as an empty array.
    /// </summary>
    public List<PackingConsolidation> PackingConsolidations { get; set; } = [];
    public List<PackOneOrder> PackOneOrders { get; set; } = [];

    public List<PackingPickTicket> PackingPickTickets { get; set; } = [];
}
