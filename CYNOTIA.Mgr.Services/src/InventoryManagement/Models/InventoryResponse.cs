/*
 * Describes one inventory record as JSON: quantity, lot number and lot dates, the location with
 * its type, zone and home location, and the item with description, image, case quantity, aliases
 * and whether a lot number is required. Each property is bound to a fixed camelCase name by its
 * attribute.
 */
using System;
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.InventoryManagement.Models;

public class InventoryResponse
{
  [JsonPropertyName("id")]
  public int Id { get; set; }

  [JsonPropertyName("invId")]
  public int? InvId { get; set; }

  [JsonPropertyName("qty")]
  public int Qty { get; set; }

  [JsonPropertyName("lotNumber")]
  public string LotNumber { get; set; }

  /// <summary>
  /// Lot and created dates travel as strings, so their format is whatever the producer writes.
  /// </summary>
  [JsonPropertyName("lotExpirationDateTime")]
  public string LotExpirationDateTime { get; set; }

  [JsonPropertyName("lotCreatedDateTime")]
  public string LotCreatedDateTime { get; set; }

  [JsonPropertyName("locationId")]
  public int LocationId { get; set; }

  [JsonPropertyName("locationName")]
  public string LocationName { get; set; }

  [JsonPropertyName("locationType")]
  public int LocationType { get; set; }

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

  [JsonPropertyName("itemCaseQty")]
  public int? ItemCaseQty { get; set; }

  [JsonPropertyName("itemAliases")]
  public IEnumerable<ItemAliasResponse> ItemAliases { get; set; }

  [JsonPropertyName("requireLotNumber")]
  public bool RequireLotNumber { get; set; }

  [JsonPropertyName("createdDate")]
  public string CreatedDate { get; set; }

  /// <summary>
  /// Aliases start as an empty collection and the lot and location strings as empty; ItemNumber,
  /// ItemDesc, ItemImageUrl and CreatedDate stay null until assigned.
  /// </summary>
  public InventoryResponse()
  {
    ItemAliases = [];
    LotNumber = String.Empty;
    LotExpirationDateTime = String.Empty;
    LotCreatedDateTime = String.Empty;
    LocationName = String.Empty;
    LocationZone = String.Empty;
    HomeLocation = String.Empty;
  }
}
