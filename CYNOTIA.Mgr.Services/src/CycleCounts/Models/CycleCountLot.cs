/*
 * Represents a lot and its quantity in JSON with fixed camelCase names. Its strings default to
 * empty, so a lot that was never filled in serializes as "" rather than null.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

public class CycleCountLot
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>
    /// On the wire this is "itemQty", not a name derived from LotQty.
    /// </summary>
    [JsonPropertyName("itemQty")]
    public int LotQty { get; set; }

    [JsonPropertyName("lotNumber")]
    public string LotNumber { get; set; }

    [JsonPropertyName("lotCreatedDateTime")]
    public string LotCreatedDateTime { get; set; }

    [JsonPropertyName("lotExpirationDateTime")]
    public string LotExpirationDateTime { get; set; }

    public CycleCountLot()
    {
        LotNumber = string.Empty;
        LotCreatedDateTime = string.Empty;
        LotExpirationDateTime = string.Empty;
    }
}
