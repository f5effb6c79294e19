using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Helper for order management transition, goes away after completion
///     <br />
///     This worked because Area Ids match Facility Ids
/// </summary>
[Obsolete("Helper for order management transition, goes away after completion")]
public class AreaMapping : UniqueKeyedBaseEntity
{
    /// <summary>
    /// AreaId is required, while the facility and zone targets are optional. Which target applies
    /// depends on MappedEntityType.
    /// </summary>
    public int AreaId { get; set; }
    public Area Area { get; set; }
    /// <summary>
    /// MappedEntityType decides whether FacilityId or ZoneId holds the mapped target.
    /// </summary>
    public AreaMappedEntityType MappedEntityType { get; set; }
    public Guid? FacilityId { get; set; }
    public Facility? Facility { get; set; }
    public int? ZoneId { get; set; }
    public Zone? Zone { get; set; }
}
