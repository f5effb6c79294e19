/*
 * Request model for creating or updating a user, carrying scalar fields plus sets of area, zone
 * and facility ids.
 */
namespace CYNOTIA.Mgr.Services.Users.Models;

public class AddOrUpdateUser
{
    /// <summary>
    /// Strings start empty and id collections start as empty sets, so a freshly built instance has
    /// no null members; UserFacilityIds gets the same default through its initializer.
    /// </summary>
    public AddOrUpdateUser()
    {
        UserName = string.Empty;
        Passkey = string.Empty;
        ExternalId = string.Empty;
        UserAreaIds = new HashSet<int>();
        UserZoneIds = new HashSet<int>();
    }

    public int Id { get; set; }
    public string UserName { get; set; }
    public string Passkey { get; set; }
    public bool Active { get; set; }
    public string ExternalId { get; set; }
    public int? GroupId { get; set; }
    public int? UserGroupId { get; set; }
    public IEnumerable<int> UserAreaIds { get; set; }
    public IEnumerable<int> UserZoneIds { get; set; }
    public IEnumerable<Guid> UserFacilityIds { get; set; } = new HashSet<Guid>();
}
