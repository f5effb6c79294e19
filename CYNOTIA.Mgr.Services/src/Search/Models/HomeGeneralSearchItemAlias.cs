using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

/// <summary>
/// An alias of the searched item, with the description and quantity of the metadata tied to it.
/// </summary>
public class HomeGeneralSearchItemAlias
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("itemId")]
    public int ItemId { get; set; }

    [JsonPropertyName("value")]
    public string Value { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    [JsonPropertyName("quantity")]
    public int Quantity { get; set; }

    public HomeGeneralSearchItemAlias()
    {
        Value = string.Empty;
        Description = string.Empty;
    }
}
