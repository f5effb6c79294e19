using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

/// <summary>
/// Represents a lot associated with a replenishment service.
/// </summary>
public class LegacyReplenServiceLot
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LegacyReplenServiceLot"/> class.
    /// </summary>
    public LegacyReplenServiceLot()
    {
        // Text fields start as empty strings rather than null, so a freshly built lot serializes
        // them as "" and readers need no null check.
        LotNumber = string.Empty;
        LotCreatedDateTime = string.Empty;
        LotExpirationDateTime = string.Empty;
    }
    
    [JsonPropertyName("id")]
    public int Id { get; set; }
    
    /// <summary>
    /// Quantity is a plain int with no range rule here, so zero or negative values pass through
    /// unchanged.
    /// </summary>
    [JsonPropertyName("itemQty")]
    public int ItemQty { get; set; }
    
    [JsonPropertyName("lotNumber")]
    public string LotNumber { get; set; }
    
    /// <summary>
    /// Dates travel as raw strings; no parsing or format check happens here, so any text in the
    /// JSON is kept as is.
    /// </summary>
    [JsonPropertyName("lotCreatedDateTime")]
    public string LotCreatedDateTime { get; set; }
    
    [JsonPropertyName("lotExpirationDateTime")]
    public string LotExpirationDateTime { get; set; }
}
