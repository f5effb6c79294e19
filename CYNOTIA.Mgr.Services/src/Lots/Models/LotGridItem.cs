/*
 * Carries one row of the Lots grid. Its property names match the columns that LotGridDataSql
 * selects, and its attributes fix camel-case JSON names.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Lots.Models;

/// <summary>
/// Transfer object representing a lot row in the Lots grid.
/// </summary>
public class LotGridItem
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("lotNumber")]
    public string LotNumber { get; set; } = string.Empty;

    [JsonPropertyName("expirationDate")]
    public DateTime? ExpirationDate { get; set; }

    [JsonPropertyName("updatedDateTime")]
    public DateTime UpdatedDateTime { get; set; }

    [JsonPropertyName("createdDateTime")]
    public DateTime CreatedDateTime { get; set; }

    // Computed columns
    [JsonPropertyName("itemCount")]
    public int ItemCount { get; set; }

    /// <summary>
    /// Counts distinct locations holding inventory for this lot, and is zero when the lot has none.
    /// </summary>
    [JsonPropertyName("locationCount")]
    public int LocationCount { get; set; }

    [JsonPropertyName("lineCount")]
    public int LineCount { get; set; }
}
