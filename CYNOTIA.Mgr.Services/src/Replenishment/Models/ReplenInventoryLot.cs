/*
 * One inventory lot as JSON: id, item quantity, lot number, and created and expiration times kept
 * as strings, so their format is whatever the filler supplies.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class ReplenInventoryLot
{
    /// <summary>
    /// All three strings start empty, so an unfilled lot serializes with "" rather than null.
    /// </summary>
    public ReplenInventoryLot()
    {
        LotNumber = string.Empty;
        LotCreatedDateTime = string.Empty;
        LotExpirationDateTime = string.Empty;
    }

    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("itemQuantity")]
    public int ItemQuantity { get; set; }

    [JsonPropertyName("lotNumber")]
    public string LotNumber { get; set; }

    [JsonPropertyName("lotCreatedDateTime")]
    public string LotCreatedDateTime { get; set; }

    [JsonPropertyName("lotExpirationDateTime")]
    public string LotExpirationDateTime { get; set; }
}
