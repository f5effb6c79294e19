/*
 * Carries one inventory row for JSON output under lower-camel names; the home search fills it for
 * lot number hits and for each inventory row of a matched item.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

public class HomeGeneralSearchInventory
{
    [JsonPropertyName("rowId")]
    public int RowId { get; set; }

    /// <summary>
    /// Nullable, yet both search projections fill it with the same id as RowId.
    /// </summary>
    [JsonPropertyName("inventoryId")]
    public int? InventoryId { get; set; }

    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }

    [JsonPropertyName("locationId")]
    public int LocationId { get; set; }

    [JsonPropertyName("locationName")]
    public string LocationName { get; set; }

    [JsonPropertyName("locationType")]
    public int LocationType { get; set; }

    [JsonPropertyName("zone")]
    public string Zone { get; set; }

    [JsonPropertyName("lotNumber")]
    public string LotNumber { get; set; }

    /// <summary>
    /// Dates are kept as text: the search formats them with the invariant culture and leaves this
    /// empty when the lot has no expiry.
    /// </summary>
    [JsonPropertyName("lotExpirationDateTime")]
    public string LotExpirationDateTime { get; set; }

    [JsonPropertyName("quantity")]
    public int Quantity { get; set; }

    [JsonPropertyName("createdDateTime")]
    public string CreatedDateTime { get; set; }

    [JsonPropertyName("updatedDateTime")]
    public string UpdatedDateTime { get; set; }

    public HomeGeneralSearchInventory()
    {
        ItemNumber = string.Empty;
        LocationName = string.Empty;
        Zone = string.Empty;
        LotNumber = string.Empty;
        LotExpirationDateTime = string.Empty;
        CreatedDateTime = string.Empty;
        UpdatedDateTime = string.Empty;
    }
}
