using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

/// <summary>
/// One candidate item, offered when an alias or a partial text matches several items.
/// </summary>
public class HomeGeneralSearchAliasItem
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }

    [JsonPropertyName("itemDescription")]
    public string? ItemDescription { get; set; }

    [JsonPropertyName("imageUrl")]
    public string? ImageUrl { get; set; }

    public HomeGeneralSearchAliasItem()
    {
        ItemNumber = string.Empty;
    }
}
