using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Deprecated in favor of Facilities. Will be removed in a future version.
/// </summary>
[Obsolete("Deprecated in favor of Facilities. Will be removed in a future version.")]
public class UserArea : LegacyEntity
{
    /// <summary>
    /// Join record between a user and an area, with both required ids stored as ints.
    /// </summary>
    public int UserId { get; set; }
    public User User { get; set; } = null!;

    public int AreaId { get; set; }
    public Area Area { get; set; } = null!;

    public UserArea()
    {
        // These repeat the property initializers above. Both still leave the required links to be
        // set before use.
        User = null!;
        Area = null!;
    }
}
