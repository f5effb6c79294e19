/*
 * Abstract Lpn entity that starts as Available, with an empty number and empty child and inventory
 * lists. Lpns nest through ParentLpn and ChildLpns, and each records an optional current location
 * and facility.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

public abstract class Lpn : UniqueKeyedBaseEntity
{
    protected Lpn() : base()
    {
        this.LpnNumber = string.Empty;
        this.Status = LpnStatus.Available;
        this.ChildLpns = new List<Lpn>();
        this.Inventory = new List<Inventory>();
    }

    public string LpnNumber { get; set; }
    /// <summary>
    /// The protected setter lets each subclass fix its own Type, so outside code can read it but
    /// not change it.
    /// </summary>
    public LpnType Type { get; protected set; }
    public LpnStatus Status { get; set; }
    public decimal? Weight { get; set; }
    public decimal? Length { get; set; }
    public decimal? Width { get; set; }
    public decimal? Height { get; set; }
    public string Notes { get; set; }

    public int? CurrentLocationId { get; set; }
    public Location CurrentLocation { get; set; }
    public Guid? CurrentFacilityId { get; set; }
    public Facility CurrentFacility { get; set; }

    public Guid? ParentLpnId { get; set; }
    public Lpn ParentLpn { get; set; }

    public List<Lpn> ChildLpns { get; set; }
    public List<Inventory> Inventory { get; set; }
}
