using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

/// <summary>
/// Items whose number or description contains the searched text; Value echoes that text.
/// </summary>
public class HomeGeneralSearchItems
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("value")]
    public string Value { get; set; }

    [JsonPropertyName("items")]
    public List<HomeGeneralSearchAliasItem> Items { get; set; }

    public HomeGeneralSearchItems()
    {
        Value = string.Empty;
        Items = [];
    }
}
