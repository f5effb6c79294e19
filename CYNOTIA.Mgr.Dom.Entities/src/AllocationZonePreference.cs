/*
 * Links one allocation process to one zone category, with an inclusion Mode, an optional SortOrder
 * and an optional Score. Each side is held both as a Guid Id and as a navigation property.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AllocationZonePreference : UniqueKeyedBaseEntity
{
    public AllocationZonePreference()
    {
        // The navigations start null, so the two Id properties are what carry the links.
        AllocationProcess = null;
        ZoneCategory = null;
    }

    public ZoneInclusionMode Mode { get; set; }
    public int? SortOrder { get; set; }
    public ScoringFactor? Score { get; set; }
    public Guid AllocationProcessId { get; set; }
    public AllocationProcess AllocationProcess { get; set; }
    public Guid ZoneCategoryId { get; set; }
    public ZoneCategory ZoneCategory { get; set; }
}
