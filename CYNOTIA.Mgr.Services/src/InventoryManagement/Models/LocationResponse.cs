/*
 * JSON shape of the location behind scanned inventory, carrying its zone and whether it accepts
 * several lots, with wire names fixed by JsonPropertyName.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.InventoryManagement.Models;

/// <summary>
/// The scanned location of an InventoryLocationResponse.
/// </summary>
public class LocationResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("locType")]
    public int LocType { get; set; }

    [JsonPropertyName("zoneId")]
    public int ZoneId { get; set; }

    [JsonPropertyName("zoneName")]
    public string ZoneName { get; set; } = string.Empty;

    [JsonPropertyName("allowMultipleLots")]
    public bool AllowMultipleLots { get; set; }
}
