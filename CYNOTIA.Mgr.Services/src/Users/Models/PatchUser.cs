/*
 * Carries the values for a partial user update, where the service applies only the properties
 * named in the caller's provided-field set.
 */
namespace CYNOTIA.Mgr.Services.Users.Models;

public class PatchUser
{
    public string UserName { get; set; } = string.Empty;
    public string Passkey { get; set; } = string.Empty;
    public bool Active { get; set; }
    public string? ExternalId { get; set; }
    public int? UserGroupId { get; set; }
    public IEnumerable<int> UserZoneIds { get; set; } = new HashSet<int>();
    public IEnumerable<Guid> UserFacilityIds { get; set; } = new HashSet<Guid>();
}
