namespace CYNOTIA.Cmn.Dom.Entities;

/// <summary>
/// An entity keyed by a Guid.
/// </summary>
public abstract class UniqueKeyedBaseEntity : BaseEntity
{
    public Guid Id { get; set; }
}
