/*
 * Carries one device row as a plain get/set object with no logic. The row holds identity, network
 * addresses, ship location, print station, last user and sighting, and app, iOS and model details
 * for two apps. Each property's JSON name is fixed by attribute.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

public class DeviceViewItem
{
    /// <summary>
    /// JsonPropertyName overrides any serializer naming policy, so renaming a C# property leaves
    /// the JSON contract unchanged.
    /// </summary>
    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>
    /// Defaults to empty, so a new instance serializes "" rather than null; the other strings may
    /// be null.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("deviceKey")]
    public string? DeviceKey { get; set; }

    [JsonPropertyName("ipAddress")]
    public string? IpAddress { get; set; }

    [JsonPropertyName("macAddress")]
    public string? MacAddress { get; set; }

    [JsonPropertyName("tempCode")]
    public string? TempCode { get; set; }

    /// <summary>
    /// Nullable id with a separate display string beside it; nothing here keeps the pair in step.
    /// </summary>
    [JsonPropertyName("shipLocationId")]
    public int? ShipLocationId { get; set; }

    [JsonPropertyName("shipLocation")]
    public string? ShipLocation { get; set; }

    [JsonPropertyName("printStationId")]
    public int? PrintStationId { get; set; }

    [JsonPropertyName("printStation")]
    public string? PrintStation { get; set; }

    [JsonPropertyName("lastUserName")]
    public string? LastUserName { get; set; }

    [JsonPropertyName("lastSeenDateTime")]
    public DateTime? LastSeenDateTime { get; set; }

    [JsonPropertyName("fusionAppVersion")]
    public string? FusionAppVersion { get; set; }

    /// <summary>
    /// The JSON names keep a lowercase "iOS" inside. System.Text.Json matches names
    /// case-sensitively by default, so clients must send "fusioniOSVersion" exactly.
    /// </summary>
    [JsonPropertyName("fusioniOSVersion")]
    public string? FusioniOSVersion { get; set; }

    [JsonPropertyName("fusioniOSDeviceModel")]
    public string? FusioniOSDeviceModel { get; set; }

    [JsonPropertyName("fulfillmentAppVersion")]
    public string? FulfillmentAppVersion { get; set; }

    [JsonPropertyName("fulfillmentiOSVersion")]
    public string? FulfillmentiOSVersion { get; set; }

    [JsonPropertyName("fulfillmentiOSDeviceModel")]
    public string? FulfillmentiOSDeviceModel { get; set; }
}
