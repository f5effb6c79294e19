/*
 * Describes an item as JSON by id, number, description, image link, aliases and a flag for whether
 * a lot number is required.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.InventoryManagement.Models;

  public class ItemResponse
  {
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }

    [JsonPropertyName("itemDescription")]
    public string ItemDescription { get; set; }

    [JsonPropertyName("itemImageUrl")]
    public string ItemImageUrl { get; set; }

    [JsonPropertyName("itemAliases")]
    public IEnumerable<ItemAliasResponse> ItemAliases { get; set; }

    [JsonPropertyName("requireLotNumber")]
    public bool RequireLotNumber { get; set; }

    /// <summary>
    /// ItemNumber starts empty and the aliases as an empty collection, while the description and
    /// image link stay null.
    /// </summary>
    public ItemResponse()
    {
      ItemNumber = string.Empty;
      ItemAliases = [];
    }
}
