/*
 * Base for allocation process entities. It holds a name, a type, and lists of linked order
 * processes, pick tickets and zone preferences. Equality and hashing both rest only on the
 * inherited Id, so the two stay consistent.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities.Abstract;

public abstract class AllocationProcess : UniqueKeyedBaseEntity
{
    public AllocationProcess() : base()
    {
        this.Name = string.Empty;
        this.AssociatedOrderProcesses = new List<OrderProcess>();
        this.AssociatedPickTickets = new List<PickTicket>();
        this.ZonePreferences = new List<AllocationZonePreference>();
    }

    public string Name { get; set; }
    public string Description { get; set; }

    public AllocationProcessType Type { get; set; }

    public List<OrderProcess> AssociatedOrderProcesses { get; set; }
    public List<PickTicket> AssociatedPickTickets { get; set; }
    public List<AllocationZonePreference> ZonePreferences { get; set; }

    /// <summary>
    /// Null, or any object that is not an AllocationProcess, compares unequal. Two instances of
    /// different subclasses that share an Id compare equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null) { return false; }

        AllocationProcess p = obj as AllocationProcess;

        if ((System.Object)p == null) { return false; }

        return base.Id == p.Id;
    }

    public override int GetHashCode() => base.Id.GetHashCode();
}
