/*
 * One block of an AmrTask, numbered by Sequence and assigned to one waypoint. The navigations
 * start null, so TaskId and AssignedWaypointId hold the links.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AmrTaskBlock : KeyedBaseEntity
{
    public AmrTaskBlock()
    {
        Task = null;
        AssignedWaypoint = null;
    }

    public int Sequence { get; set; }
    public int TaskId { get; set; }
    public AmrTask Task { get; set; }
    public int AssignedWaypointId { get; set; }
    public AmrWaypoint AssignedWaypoint { get; set; }
}
