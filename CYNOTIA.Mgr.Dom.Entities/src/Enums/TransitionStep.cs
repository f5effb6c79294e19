/*
 * Obsolete transition steps: NotStarted at 0, then FlipCycleCounts at 1 through GoLive at 7, in
 * declaration order.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete("Helper for order management transition, goes away after completion")]
public enum TransitionStep
{
    NotStarted,
    FlipCycleCounts,
    MapAreas,
    MapZonesToFacilities,
    FixUserAssignments,
    SelectDefaultOrderProcess,
    SyncOrphans,
    GoLive
}
