/*
 * Counts what reverting an area/zone mapping undid, and lists target zones left empty.
 */
namespace CYNOTIA.Mgr.Services.Transition.Models;

public class AreaZoneRevertResult
{
    public int LocationsRestored { get; set; }
    public int UserFacilityAssignmentsRemoved { get; set; }
    public int UserZoneAssignmentsRemoved { get; set; }
    public List<string> EmptyTargetZones { get; set; } = new();
}
