/*
 * Groups order headers into a named batch with a type, status, sequence, lock flag and notes. A
 * batch can optionally be tied to an area, zone, cell pick group, cart and device.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Only for old order management.
///     <br />
///     Will be removed in a future version.
/// </summary>
[Obsolete("Only for old order management. Will be removed in a future version.")]
public class Batch : LegacyEntity
{
    public Batch()
    {
        Name = string.Empty;
        // A new batch starts Available with Sequence 0 and an empty set of order headers; Notes is
        // left null.
        Status = BatchStatus.Available;
        Sequence = 0;
        // CreateDateTime is stamped in UTC when the object is constructed, not read from any later
        // step.
        CreateDateTime = DateTime.UtcNow;
        OrderHeaders = new HashSet<OrderHeader>();
    }

    public string Name { get; set; }
    public BatchType BatchType { get; set; }
    public BatchStatus Status { get; set; }
    public int Sequence { get; set; }
    public string Notes { get; set; }
    public bool BatchLock { get; set; }
    public DateTime CreateDateTime { get; set; }
    public int? AreaId { get; set; }
    public Area Area { get; set; }
    public int? ZoneId { get; set; }
    public Zone Zone { get; set; }
    public int? CellGroupId { get; set; }
    public CellPickGroup CellGroup { get; set; }
    public int? CartId { get; set; }
    public Cart? Cart { get; set; }
    public int? DeviceId { get; set; }
    public Device? Device { get; set; }
    public ICollection<OrderHeader> OrderHeaders { get; set; }
}
