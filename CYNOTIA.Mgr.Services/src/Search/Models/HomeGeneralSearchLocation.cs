using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

/// <summary>
/// A searched location with its stock rows and the empty home or putaway slots assigned to it.
/// </summary>
public class HomeGeneralSearchLocation
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("locationType")]
    public int LocationType { get; set; }

    [JsonPropertyName("pickSequence")]
    public int PickSequence { get; set; }

    [JsonPropertyName("inventories")]
    public List<HomeGeneralSearchInventory> Inventories { get; set; }

    public HomeGeneralSearchLocation()
    {
        Name = string.Empty;
        Inventories = [];
    }
}
