/*
 * Named grouping of zones that also lists related allocation zone preferences. The constructor
 * starts the name empty and both lists empty.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ZoneCategory : UniqueKeyedBaseEntity
{
    public ZoneCategory() : base()
    {
        this.Name = string.Empty;
        this.Zones = new List<Zone>();
        this.AllocationZonePreferences = new List<AllocationZonePreference>();
    }

    public string Name { get; set; }
    public string Description { get; set; }

    public List<Zone> Zones { get; set; }
    public List<AllocationZonePreference> AllocationZonePreferences { get; set; }
}
