/*
 * Common input for creating a zone; each subclass adds one required field for the owning facility,
 * either by id or by name.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Zones.Create.Models;

public abstract class CreateZoneBase
{
    public required string Name { get; set; }
    public int Sequence { get; set; }
    /// <summary>
    /// CategoryIds and Tags start as empty lists, so input that never sets them has no null
    /// collections.
    /// </summary>
    public IReadOnlyList<Guid> CategoryIds { get; set; } = [];
    public bool EnableReplenishment { get; set; }
    public List<string> Tags { get; set; } = [];
    public bool FullOrderZone { get; set; }

    [Obsolete]
    public ZoneType Type { get; set; }
}
