namespace CYNOTIA.Mgr.Services.Zones.Update.Models;

/// <summary>
/// Only the fields named in providedFields and allowed by ZonePatchConfiguration are applied; the
/// facility is not patchable.
/// </summary>
public class PatchZone
{
    public string Name { get; set; } = string.Empty;
    public int Sequence { get; set; }
    public bool EnableReplenishment { get; set; }
    public bool FullOrderZone { get; set; }
    public Guid FacilityId { get; set; }
}
