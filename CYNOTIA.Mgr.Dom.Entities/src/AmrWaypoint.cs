/*
 * A named waypoint that may be anchored to one Location and lists the task blocks assigned to it.
 * The name starts empty.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AmrWaypoint : KeyedBaseEntity
{
    public AmrWaypoint()
    {
        Name = string.Empty;
    }

    public string Name { get; set; }
    public int? AnchorLocationId { get; set; }
    public Location? AnchorLocation { get; set; }
    public List<AmrTaskBlock> AssignedTaskBlocks { get; set; } = new();
}
