/*
 * Represents a lot with its id, item quantity, lot number, and created and expiration times held
 * as strings; JsonPropertyName fixes camel-case JSON names and the constructor sets the string
 * fields to empty.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Shared.Models;

public class ServiceLot
{
    public ServiceLot()
    {
        LotNumber = string.Empty;
        LotCreatedDateTime = string.Empty;
        LotExpirationDateTime = string.Empty;
    }
    [JsonPropertyName("id")]
    public int Id { get; set; }
    [JsonPropertyName("itemQty")]
    public int ItemQty { get; set; }
    [JsonPropertyName("lotNumber")]
    public string LotNumber { get; set; }
    [JsonPropertyName("lotCreatedDateTime")]
    public string LotCreatedDateTime { get; set; }
    [JsonPropertyName("lotExpirationDateTime")]
    public string LotExpirationDateTime { get; set; }
}
