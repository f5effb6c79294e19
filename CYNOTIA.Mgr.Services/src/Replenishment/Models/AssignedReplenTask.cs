/*
 * Describes an assigned replenishment task as JSON: its id and priority, the required, open-order
 * and on-location quantities, the location with its pick sequence and zone, item details, and lot
 * data. Each property has an explicit camelCase JSON name, so the keys do not depend on the
 * serializer's naming policy. The chosen lot is held as text, and candidate lots are listed in
 * AvailableLots. ItemAliases reuses the shared FlatItemAlias model.
 */
using System.Text.Json.Serialization;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class AssignedReplenTask
{
	/// <summary>
	/// Strings start empty and both collections start as empty lists, so a task that is never
	/// filled in serializes with "" and [] rather than null.
	/// </summary>
	public AssignedReplenTask()
	{
		LocationName = string.Empty;
		LocationZone = string.Empty;
		ItemNumber = string.Empty;
		ItemDesc = string.Empty;
		ItemImageUrl = string.Empty;
		LotNumber = string.Empty;
		LotExpirationDateTime = string.Empty;
		AvailableLots = new List<ReplenInventoryLot>();
		ItemAliases = new List<FlatItemAlias>();
	}

	[JsonPropertyName("id")]
	public int Id { get; set; }

	[JsonPropertyName("priority")]
	public int Priority { get; set; }

	[JsonPropertyName("reqQuantity")]
	public int ReqQuantity { get; set; }

	[JsonPropertyName("openOrderQuantity")]
	public int OpenOrderQuantity { get; set; }

	[JsonPropertyName("locationQuantity")]
	public int LocationQuantity { get; set; }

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

	[JsonPropertyName("requireLotNumber")]
	public bool RequireLotNumber { get; set; }

	[JsonPropertyName("lotNumber")]
	public string LotNumber { get; set; }

	[JsonPropertyName("quantityNotTrackedByLot")]
	public int QuantityNotTrackedByLot { get; set; }

	[JsonPropertyName("newlyTrackedLot")]
	public bool NewlyTrackedLot { get; set; }

	[JsonPropertyName("lotExpirationDateTime")]
	public string LotExpirationDateTime { get; set; }

	[JsonPropertyName("availableLots")]
	public IEnumerable<ReplenInventoryLot> AvailableLots { get; set; }

	[JsonPropertyName("itemAliases")]
	public IEnumerable<FlatItemAlias> ItemAliases { get; set; }
}
