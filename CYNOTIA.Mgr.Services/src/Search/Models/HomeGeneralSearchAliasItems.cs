using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

/// <summary>
/// An alias linked to several items: the alias and the items to choose from.
/// </summary>
public class HomeGeneralSearchAliasItems
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("value")]
    public string Value { get; set; }

    [JsonPropertyName("aliasItems")]
    public List<HomeGeneralSearchAliasItem> AliasItems { get; set; }

    public HomeGeneralSearchAliasItems()
    {
        Value = string.Empty;
        AliasItems = [];
    }
}
