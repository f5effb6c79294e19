/*
 * JSON shape of a putaway task under fixed camelCase keys: id and quantity, a nested lot with a
 * flag saying whether a lot number is required, the target location with its pick sequence and
 * zone, the home location name, item details with the item's replen zone and aliases, and the
 * needed and open-order quantities. Unlike AssignedReplenTask, the location id is a plain int, and
 * the lot is a single ReplenInventoryLot rather than a list.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class ReplenPutawayTask
{
	/// <summary>
	/// Only the seven strings are preset to empty. Lot and ItemAliases are not assigned here, and
	/// CreatedDate is nullable.
	/// </summary>
	public ReplenPutawayTask()
	{
		LocationName = string.Empty;
		LocationZone = string.Empty;
		HomeLocation = string.Empty;
		ItemNumber = string.Empty;
		ItemDesc = string.Empty;
		ItemImageUrl = string.Empty;
		ItemReplenZone = string.Empty;
	}

	[JsonPropertyName("id")]
	public int Id { get; set; }

	[JsonPropertyName("quantity")]
	public int Quantity { get; set; }

	[JsonPropertyName("lot")]
	public ReplenInventoryLot Lot { get; set; }

	[JsonPropertyName("requireLotNumber")]
	public bool RequireLotNumber { get; set; }

	[JsonPropertyName("locationId")]
	public int LocationId { get; set; }

	[JsonPropertyName("locationName")]
	public string LocationName { get; set; }

    [JsonPropertyName("locationPickSeq")]
    public int LocationPickSeq { get; set; }

    [JsonPropertyName("locationZone")]
	public string LocationZone { get; set; }

	[JsonPropertyName("homeLocation")]
	public string HomeLocation { get; set; }

	[JsonPropertyName("itemId")]
	public int ItemId { get; set; }

	[JsonPropertyName("itemNumber")]
	public string ItemNumber { get; set; }

	[JsonPropertyName("itemDesc")]
	public string ItemDesc { get; set; }

	[JsonPropertyName("itemImageUrl")]
	public string ItemImageUrl { get; set; }

	[JsonPropertyName("itemReplenZone")]
	public string ItemReplenZone { get; set; }

	[JsonPropertyName("itemCaseQuantity")]
	public int? ItemCaseQuantity { get; set; }

	[JsonPropertyName("itemAliases")]
	public IEnumerable<FlatItemAlias> ItemAliases { get; set; }

	[JsonPropertyName("neededQuantity")]
	public int NeededQuantity { get; set; }

	[JsonPropertyName("openOrderQuantity")]
	public int OpenOrderQuantity { get; set; }

	[JsonPropertyName("createdDate")]
	public string? CreatedDate { get; set; }
}
