/*
 * Merge request locating the source and destination consolidations by their numbers, within one
 * order given by its order number.
 */
namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

public class MergeFulfillableConsolidationsWithNames : MergeFulfillableConsolidationsBase
{
    public required string OrderNumber { get; init; }
    public required string SourcePickTicketConsolidationNumber { get; init; }
    public required string DestinationPickTicketConsolidationNumber { get; init; }
}
