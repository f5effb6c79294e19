/*
 * Abstract workstation entity with a name, type, active flag, optional facility and optional
 * active user. It also holds a list of locations that the constructor starts empty.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

public abstract class WorkStation : UniqueKeyedBaseEntity
{
    protected WorkStation() : base()
    {
        this.Name = string.Empty;
        this.Locations = new List<Location>();
    }

    public string Name { get; set; }
    public string Description { get; set; }
    public WorkStationType Type { get; set; }
    public bool IsActive { get; set; }

    public Guid? FacilityId { get; set; }
    public Facility Facility { get; set; }

    public int? ActiveUserId { get; set; }
    public User ActiveUser { get; set; }
    public List<Location> Locations { get; set; }
}
