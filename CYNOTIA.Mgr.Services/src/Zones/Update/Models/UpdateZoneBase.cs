namespace CYNOTIA.Mgr.Services.Zones.Update.Models;

/// <summary>
/// Shared fields for a full zone update, mirroring CreateZoneBase: every field is written, so
/// omitted categories or tags clear the stored ones.
/// </summary>
public abstract class UpdateZoneBase
{
    public required string Name { get; set; }
    public int Sequence { get; set; }
    public IReadOnlyList<Guid> CategoryIds { get; set; } = [];
    public bool EnableReplenishment { get; set; }
    public List<string> Tags { get; set; } = [];
    public bool FullOrderZone { get; set; }
}
