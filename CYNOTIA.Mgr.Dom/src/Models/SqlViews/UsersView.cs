namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

/// <summary>
/// View model for user list display.
/// Maps to the VUsers view.
/// </summary>
public class UsersView
{
    // User identification
    public int Id { get; set; }
    /// <summary>
    /// Nullable, unlike UserName in LegacyUserViewItem.
    /// </summary>
    public string? Username { get; set; }
    public bool Active { get; set; }

    // User Settings
    public string? UserImageUrl { get; set; }

    // Group
    public int? UserGroupId { get; set; }
    public string? UserGroupName { get; set; }

    // Facility and Zone assignments
    public int FacilityCount { get; set; }
    public int ZoneCount { get; set; }            // Total zone count across all facilities

    // Aggregate strings
    public string? UserFacilities { get; set; }   // Comma-delimited unique facility names
    public string? UserZones { get; set; }        // Comma-delimited unique zone names across all facilities
}
