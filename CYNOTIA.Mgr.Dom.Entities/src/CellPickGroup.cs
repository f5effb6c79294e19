using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>Cell pick will be rewritten. Will be removed in a future version.</summary>
[Obsolete("Cell pick will be rewritten. Will be removed in a future version.")]
public class CellPickGroup : LegacyEntity
{
    public CellPickGroup() => Cells = new HashSet<CellPickCell>();

    public string Name { get; set; }
    /// <summary>
    /// BatchSize is stored on the group and carries no range check here.
    /// </summary>
    public int BatchSize { get; set; }
    public ICollection<CellPickCell> Cells { get; set; }
}
