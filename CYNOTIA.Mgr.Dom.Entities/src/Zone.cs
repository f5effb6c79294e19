/*
 * Zone entity with an integer key plus a version 7 Guid Uid created at construction. It holds a
 * name, a sequence, replenishment and full-order flags, and an optional facility. The constructor
 * starts every collection empty.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Zone : KeyedBaseEntity
{
    public Zone() : base()
    {
        this.Uid = Guid.CreateVersion7();
        this.Locations = new HashSet<Location>();
        this.Categories = new List<ZoneCategory>();
        this.PutawayLocations = new HashSet<Location>();
        this.UserZones = new HashSet<UserZone>();
        this.PutawayItems = new HashSet<ItemMaster>();
        this.Tags = new List<Tag>();
    }

    public Guid Uid { get; set; }
    public string Name { get; set; }
    public int Sequence { get; set; }
    public bool EnableReplenishment { get; set; }
    public bool FullOrderZone { get; set; }

    public Guid? FacilityId { get; set; }
    public Facility Facility { get; set; }

    /// <summary>
    /// These start as HashSets, which ignore adding an item already present by that type's
    /// equality. A replacing assignment may supply any ICollection instead.
    /// </summary>
    public ICollection<Location> Locations { get; set; }
    public List<ZoneCategory> Categories { get; set; }
    public ICollection<Location> PutawayLocations { get; set; }
    public ICollection<UserZone> UserZones { get; set; }
    public ICollection<ItemMaster> PutawayItems { get; set; }
    public List<Tag> Tags { get; set; }

    /// <summary>
    /// This relates to either Type of Area [Picking] or a Place Area [PASS-Automation]
    /// </summary>
    [Obsolete]
    public ZoneType Type { get; set; }
}
