/*
 * Obsolete abstract base that gives an entity only an integer Id.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

/// <summary>Use KeyedBaseEntity instead.</summary>
[Obsolete]
public abstract class LegacyEntity
{
    public int Id { get; set; }

    protected LegacyEntity() : base()
    {
    }
}
