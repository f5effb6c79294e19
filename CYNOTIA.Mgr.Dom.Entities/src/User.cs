/*
 * Represents a user with a name, passkey, active flag and optional links to a group, a user group
 * and a current facility. It also holds collections of assigned areas, zones and facilities, plus
 * the order details, inventory records and picks tied to the user.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class User : KeyedBaseEntity
{
    public Guid Uid { get; set; }
    public string UserName { get; set; }
    public string Passkey { get; set; }
    public bool Active { get; set; }
    public string? UserImageUrl { get; set; }
    public string? ExternalId { get; set; }
    public int? GroupId { get; set; }
    public Group? Group { get; set; }
    public int? UserGroupId { get; set; }
    public UserGroup? UserGroup { get; set; }
    public Guid? CurrentFacilityId { get; set; }
    public Facility? CurrentFacility { get; set; }

    public ICollection<UserArea> UserAreas { get; set; }
    public ICollection<UserZone> UserZones { get; set; }
    public List<UserFacility> UserFacilities { get; set; }
    public ICollection<OrderDetail> VerifiedOrderDetails { get; set; }
    public ICollection<Inventory> Inventories { get; set; }
    public ICollection<Inventory> CycleCountedInventories { get; set; }
    public ICollection<OrderDetailPick> OrderDetailPicks { get; set; }

    public User()
    {
        // CreateVersion7 gives each new instance its own time-ordered Guid, so a freshly built
        // user never has an empty Uid; assigning Uid later replaces this value.
        Uid = Guid.CreateVersion7();
        UserName = string.Empty;
        Passkey = string.Empty;

        UserAreas = new HashSet<UserArea>();
        UserZones = new HashSet<UserZone>();
        // UserFacilities is a List, so it keeps order and allows duplicates, unlike the HashSet
        // collections around it.
        UserFacilities = [];
        VerifiedOrderDetails = new HashSet<OrderDetail>();
        Inventories = new HashSet<Inventory>();
        CycleCountedInventories = new HashSet<Inventory>();
        OrderDetailPicks = new HashSet<OrderDetailPick>();
    }
}
