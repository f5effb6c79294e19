using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>Cell pick will be rewritten. Will be removed in a future version.</summary>
[Obsolete("Cell pick will be rewritten. Will be removed in a future version.")]
public class CellPickCell : LegacyEntity
{
    public CellPickCell()
    {
        Group = null;
        Locations = new HashSet<Location>();
    }

    public string Name { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Sequence orders cells within their group.
    /// </summary>
    public int Sequence { get; set; }
    public int GroupId { get; set; }
    public CellPickGroup Group { get; set; }
    public ICollection<Location> Locations { get; set; }
}
