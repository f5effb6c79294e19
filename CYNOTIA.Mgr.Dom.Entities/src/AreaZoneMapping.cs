using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Helper for order management transition, goes away after completion
///     <br />
///     This worked because Area Ids match Facility Ids
/// </summary>
[Obsolete("Helper for order management transition, goes away after completion")]
public class AreaZoneMapping : UniqueKeyedBaseEntity
{
    /// <summary>
    /// Every link here is nullable. Which of the source or target ids is filled depends on
    /// MappedEntityType.
    /// </summary>
    public int? AreaId { get; set; }
    public Area? Area { get; set; }
    /// <summary>
    /// Source and target zones are separate navigations to the same entity type, so each needs its
    /// own relationship configuration.
    /// </summary>
    public int? SourceZoneId { get; set; }
    public Zone? SourceZone { get; set; }
    public AreaMappedEntityType MappedEntityType { get; set; }
    public Guid? FacilityId { get; set; }
    public Facility? Facility { get; set; }
    public int? TargetZoneId { get; set; }
    public Zone? TargetZone { get; set; }
}
