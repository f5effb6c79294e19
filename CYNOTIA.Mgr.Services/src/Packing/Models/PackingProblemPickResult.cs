using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Packing.Models;

/// <summary>
/// Outcome of a single problem pick (shorted, lot/serial mismatch, etc.) inside
/// a pack-one consolidation.
/// </summary>
public class PackingProblemPickResult
{
    /// <summary>
    /// Identifies the line the problem pick touched.
    /// </summary>
    [JsonPropertyName("consolidationLineId")]
    public Guid ConsolidationLineId { get; set; }

    /// <summary>
    /// True once the whole pack-one consolidation counts as fully packed after this pick.
    /// </summary>
    [JsonPropertyName("isPackedComplete")]
    public bool IsPackedComplete { get; set; }
}
