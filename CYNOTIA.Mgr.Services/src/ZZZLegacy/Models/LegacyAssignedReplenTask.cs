/*
 * JSON shape for one assigned replenishment task, with fixed camelCase property names. It carries
 * the task's quantities, target location, item details, lot tracking state, the lots on offer and
 * item aliases. Because the names come from JsonPropertyName, the wire format does not depend on
 * the serializer's naming policy.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyAssignedReplenTask
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("priority")]
    public int Priority { get; set; }

    [JsonPropertyName("reqQty")]
    public int ReqQty { get; set; }

    [JsonPropertyName("openOrderQty")]
    public int OpenOrderQty { get; set; }

    [JsonPropertyName("locQty")]
    public int LocQty { get; set; }

    /// <summary>
    /// LocationId is nullable while LocationPickSeq is not, so a task without a location still
    /// serialises a pick sequence, 0 unless set.
    /// </summary>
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

    [JsonPropertyName("requireLotNumber")]
    public bool RequireLotNumber { get; set; }

    [JsonPropertyName("lotNumber")]
    public string LotNumber { get; set; }

    [JsonPropertyName("qtyNotTrackedByLot")]
    public int QtyNotTrackedByLot { get; set; }

    [JsonPropertyName("newlyTrackedLot")]
    public bool NewlyTrackedLot { get; set; }

    /// <summary>
    /// The lot expiration is carried as a string, not a DateTime, so its format is whatever the
    /// producer writes.
    /// </summary>
    [JsonPropertyName("lotExpirationDateTime")]
    public string LotExpirationDateTime { get; set; }

    [JsonPropertyName("availableLots")]
    public IEnumerable<LegacyReplenServiceLot> AvailableLots { get; set; }

    [JsonPropertyName("itemAliases")]
    public IEnumerable<FlatItemAlias> ItemAliases { get; set; }

    /// <summary>
    /// Every string and both collections are initialised, so a task serialised before being filled
    /// in emits empty strings and empty arrays instead of nulls. LocationId and ItemCaseQty can
    /// still come out as null.
    /// </summary>
    public LegacyAssignedReplenTask()
    {
        LocationName = string.Empty;
        LocZone = string.Empty;
        ItemNumber = string.Empty;
        ItemDesc = string.Empty;
        ItemImageUrl = string.Empty;
        LotNumber = string.Empty;
        LotExpirationDateTime = string.Empty;
        AvailableLots = new List<LegacyReplenServiceLot>();
        ItemAliases = new List<FlatItemAlias>();
    }
}
