/*
 * A slimmer JSON shape of an available replenishment task: id, priority, needed quantity, and
 * location and item details, with no lot data or collections. Keys are fixed camelCase names set
 * by JsonPropertyName.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class AvailableReplenTask
{
    /// <summary>
    /// Only the five strings get defaults. The nullable LocationId and ItemCaseQuantity stay null,
    /// and the ints stay 0, until they are set.
    /// </summary>
    public AvailableReplenTask()
    {
        LocationName = string.Empty;
        LocationZone = string.Empty;
        ItemNumber = string.Empty;
        ItemDesc = string.Empty;
        ItemImageUrl = string.Empty;
    }

    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("priority")]
    public int Priority { get; set; }

    [JsonPropertyName("neededQuantity")]
    public int NeededQuantity { get; set; }

    [JsonPropertyName("locationId")]
    public int? LocationId { get; set; }

    [JsonPropertyName("locationName")]
    public string LocationName { get; set; }

    [JsonPropertyName("locationPickSeq")]
    public int LocationPickSeq { get; set; }

    [JsonPropertyName("locationZone")]
    public string LocationZone { get; set; }

    [JsonPropertyName("itemId")]
    public int ItemId { get; set; }

    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }

    [JsonPropertyName("itemDesc")]
    public string ItemDesc { get; set; }

    [JsonPropertyName("itemImageUrl")]
    public string ItemImageUrl { get; set; }

    [JsonPropertyName("itemCaseQuantity")]
    public int? ItemCaseQuantity { get; set; }
}
