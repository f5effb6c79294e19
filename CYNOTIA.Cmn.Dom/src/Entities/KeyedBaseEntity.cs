namespace CYNOTIA.Cmn.Dom.Entities;

/// <summary>
/// An entity keyed by a database-generated integer.
/// </summary>
public abstract class KeyedBaseEntity : BaseEntity
{
    public int Id { get; set; }
}
