/*
 * Tracks one attempt at the order management transition. It stores the overall status, the current
 * step, a nullable UTC timestamp for each milestone reached, rollback and cancel times, and
 * free-text notes. Null timestamps mean the milestone was not recorded.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("Helper for order management transition, goes away after completion")]
public class OrderManagementTransitionAttempt : UniqueKeyedBaseEntity
{
    public TransitionStatus Status { get; set; }

    public TransitionStep CurrentStep { get; set; }

    /// <summary>
    /// Each milestone timestamp is independent. Nothing in this class enforces their order or ties
    /// them to CurrentStep.
    /// </summary>
    public DateTime? CycleCountsFlippedUtc { get; set; }

    public DateTime? AreasMappedUtc { get; set; }

    public DateTime? UserAssignmentsFixedUtc { get; set; }

    public DateTime? OrphansSyncedUtc { get; set; }

    public DateTime? GoLiveUtc { get; set; }

    public DateTime? RolledBackUtc { get; set; }

    public DateTime? CancelledUtc { get; set; }

    public DateTime? LastBgProcessorSyncUtc { get; set; }

    public DateTime? BgProcessorCleanupCompletedUtc { get; set; }

    public string? Notes { get; set; }

    /// <summary>
    /// The empty constructor leaves the enums at their defaults and every nullable field null.
    /// </summary>
    public OrderManagementTransitionAttempt()
    {
    }
}
