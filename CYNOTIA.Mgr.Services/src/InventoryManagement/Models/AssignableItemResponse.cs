/*
 * Carries an assignable item's id, number, description and image link, each serialized under the
 * JSON name its attribute gives.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.InventoryManagement.Models;

  public class AssignableItemResponse
  {
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }

    [JsonPropertyName("itemDescription")]
    public string ItemDescription { get; set; }

    [JsonPropertyName("itemImageUrl")]
    public string ItemImageUrl { get; set; }

    /// <summary>
    /// Only ItemNumber is preset; the other strings start null.
    /// </summary>
    public AssignableItemResponse()
    {
      ItemNumber = string.Empty;
    }
}
