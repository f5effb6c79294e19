/*
 * Merge request identifying the source and destination consolidations directly by Guid id.
 */
namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

public class MergeFulfillableConsolidationsWithIds : MergeFulfillableConsolidationsBase
{
    public required Guid SourceId { get; init; }
    public required Guid DestinationId { get; init; }
}
