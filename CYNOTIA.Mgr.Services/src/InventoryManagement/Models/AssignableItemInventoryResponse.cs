/*
 * Describes one inventory record for an assignable item as JSON, pairing quantity and location
 * fields with the item's number, description, image and case quantity. Each property is bound to a
 * fixed camelCase JSON name through its attribute.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.InventoryManagement.Models;

public class AssignableItemInventoryResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("invId")]
    public int? InvId { get; set; }

    [JsonPropertyName("qty")]
    public int Qty { get; set; }

    [JsonPropertyName("locationId")]
    public int LocationId { get; set; }

    [JsonPropertyName("locationName")]
    public string LocationName { get; set; }

    [JsonPropertyName("locationType")]
    public int LocationType { get; set; }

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

    [JsonPropertyName("itemCaseQty")]
    public int? ItemCaseQty { get; set; }

    /// <summary>
    /// ItemNumber and LocationName start empty, while ItemDesc, ItemImageUrl and LocationZone stay
    /// null until assigned.
    /// </summary>
    public AssignableItemInventoryResponse()
    {
      ItemNumber = string.Empty;
      LocationName = string.Empty;
    }
}
