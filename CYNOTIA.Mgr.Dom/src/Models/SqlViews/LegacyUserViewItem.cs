/*
 * Read model for one user row whose JSON names are fixed by attributes, so renaming a C# property
 * does not change the serialized field names.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews
{
    public class LegacyUserViewItem
    {
        /// <summary>
        /// Sets UserName to an empty string so the non-nullable property does not start out null
        /// when an instance is created without a value for it.
        /// </summary>
        public LegacyUserViewItem()
        {
            UserName = string.Empty;
        }
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonPropertyName("userName")]
        public string UserName { get; set; }

        [JsonPropertyName("active")]
        public bool Active { get; set; }

        [JsonPropertyName("userImageUrl")]
        public string? UserImageUrl { get; set; }

        [JsonPropertyName("group")]
        public string? Group { get; set; }

        [JsonPropertyName("userGroup")]
        public string? UserGroup { get; set; }

        [JsonPropertyName("areaCount")]
        public int AreaCount { get; set; }

        [JsonPropertyName("zoneCount")]
        public int ZoneCount { get; set; }

        [JsonPropertyName("userAreas")]
        public string? UserAreas { get; set; }

        [JsonPropertyName("userZones")]
        public string? UserZones { get; set; }
    }
}
