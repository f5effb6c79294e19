/*
 * JSON shape for a replenishment task that is not yet assigned. It keeps the assigned task's
 * location and item fields but has a single NeededQty in place of the required, open-order and
 * location quantities, and it has no lot data or aliases.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyAvailableReplenTask
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("priority")]
    public int Priority { get; set; }

    [JsonPropertyName("neededQty")]
    public int NeededQty { get; set; }

    [JsonPropertyName("locationId")]
    public int? LocationId { get; set; }

    [JsonPropertyName("locationName")]
    public string LocationName { get; set; }

    [JsonPropertyName("locationPickSeq")]
    public int LocationPickSeq { get; set; }

    [JsonPropertyName("locZone")]
    public string LocZone { get; set; }

    [JsonPropertyName("itemId")]
    public int ItemId { get; set; }

    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }

    [JsonPropertyName("itemDesc")]
    public string ItemDesc { get; set; }

    [JsonPropertyName("itemImageUrl")]
    public string ItemImageUrl { get; set; }

    [JsonPropertyName("itemCaseQty")]
    public int? ItemCaseQty { get; set; }

    /// <summary>
    /// Strings start empty so they serialise as empty text rather than null; LocationId and
    /// ItemCaseQty may still serialise as null.
    /// </summary>
    public LegacyAvailableReplenTask()
    {
        LocationName = string.Empty;
        LocZone = string.Empty;
        ItemNumber = string.Empty;
        ItemDesc = string.Empty;
        ItemImageUrl = string.Empty;
    }
}
