/*
 * Response that pairs a consolidation id with its packing lines; Lines starts empty so it
 * serializes as an empty array, not null.
 */
using System.Text.Json.Serialization;
namespace CYNOTIA.Mgr.Services.Packing.Models;

public class PackingConsolidationLinesResponse
{
    [JsonPropertyName("consolidationId")]
    public Guid ConsolidationId { get; set; }

    [JsonPropertyName("lines")]
    public IEnumerable<PackingConsolidationLine> Lines { get; set; } = [];
}
