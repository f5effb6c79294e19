using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Deprecated in favor of the Facility implementation.
///     <br />Will be removed in a future version.
/// </summary>
[Obsolete("Deprecated in favor of the Facility implementation. Will be removed in a future version.")]
public class Area : LegacyEntity
{
    public Area()
    {
        // Collections are HashSets, so adding the same entity reference twice keeps only one
        // entry.
        Name = string.Empty;
        Locations = new HashSet<Location>();
        UserAreas = new HashSet<UserArea>();
    }

    public string Name { get; set; }
    public AreaType AreaType { get; set; }
    public ICollection<Location> Locations { get; set; }
    public ICollection<UserArea> UserAreas { get; set; }
}
