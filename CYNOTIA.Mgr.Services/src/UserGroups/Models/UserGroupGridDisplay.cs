/*
 * Row shape for the user-group grid. JsonPropertyName attributes fix each camelCase name, so
 * System.Text.Json output does not depend on the serializer's naming policy.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// The Grid Display Model for the User Groups Module.
/// </summary>
public class UserGroupGridDisplay
{
    public UserGroupGridDisplay()
    {
        Name = string.Empty;
        OrderProcesses = string.Empty;
    }

    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("totalUsers")]
    public int TotalUsers { get; set; }

    /// <summary>
    /// A single string field rather than a list. It defaults to empty, not null.
    /// </summary>
    [JsonPropertyName("orderProcesses")]
    public string OrderProcesses { get; set; }
}
