/*
 * Request body for creating or updating a zone category; the constructor starts Name as empty and
 * ZoneIds as an empty list, so neither is null when the JSON omits them.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.ZoneCategories.Models;

public class AddOrUpdateZoneCategory
{
    public AddOrUpdateZoneCategory()
    {
        Name = string.Empty;
        ZoneIds = [];
    }

    [JsonPropertyName("id")]
    public Guid? Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("zoneIds")]
    public List<int> ZoneIds { get; set; }
}
