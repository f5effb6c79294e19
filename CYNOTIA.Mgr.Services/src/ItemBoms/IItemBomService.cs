using ErrorOr;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Services.ItemBoms.Models;

namespace CYNOTIA.Mgr.Services.ItemBoms;

/// <summary>
/// BOM versions move Draft → Pending → Active → Retired, and only Draft can be edited.
/// </summary>
public interface IItemBomService
{
    /// <summary>
    /// Creates a new Draft BOM version with the given component set. Does NOT
    /// archive any existing Active row. The new version becomes Pending until
    /// <see cref="SetActiveAsync"/> is called for it.
    /// </summary>
    Task<ErrorOr<Guid>> CreateBomAsync(CreateItemBom data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a new BOM version under an existing item master. Status is taken
    /// from the request (Draft or Active); see <see cref="AddItemBomVersion.Status"/>.
    /// Active is rejected when the request also schedules a future window
    /// (EffectiveDatetime / ExpirationDatetime); activation into a window is a
    /// strict subset of Draft-then-SetActive.
    /// </summary>
    Task<ErrorOr<Guid>> AddVersionAsync(AddItemBomVersion data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the entire component set on a Draft version atomically. The
    /// caller submits the COMPLETE list; missing components are removed and
    /// new ones added. Only valid while <see cref="ItemBomVersion.Status"/> is
    /// Draft — Pending/Active/Retired versions are immutable.
    /// </summary>
    Task<ErrorOr<Success>> UpdateDraftComponentsAsync(Guid versionId, IReadOnlyList<DraftItemBomComponent> components, CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates a Draft version, transitions it to Pending, and stamps
    /// PublishId/Revision/EffectiveDate. The new version is NOT yet being
    /// applied — application happens via <see cref="SetActiveAsync"/>.
    /// </summary>
    Task<ErrorOr<Success>> PublishVersionAsync(Guid versionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Transitions an Active version to Retired. The next BOM in line is NOT
    /// promoted automatically — callers should follow up with
    /// <see cref="SetActiveAsync"/> for the next version they want active.
    /// </summary>
    Task<ErrorOr<Success>> RetireVersionAsync(Guid versionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Single staging verb that drives version Status transitions. Covers four
    /// scenarios atomically:
    /// <list type="bullet">
    /// <item><description>Existing pending version → Active (immediate cutover).</description></item>
    /// <item><description>Existing draft + scheduled window → Active window.</description></item>
    /// <item><description>Existing draft + immediate flag → Active (no window).</description></item>
    /// <item><description>No existing draft, staged components + immediate → creates and activates.</description></item>
    /// </list>
    /// The new version's <c>Status</c> always becomes Active after the call;
    /// reserved for the command-queue executor / integration import caller cases.
    /// Background pickups that fall inside the new version's window are restaged.
    /// </summary>
    Task<ErrorOr<Guid>> SetActiveAsync(SetActiveItemBom data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the version with <c>Status == Active</c> that is in effect at
    /// <paramref name="asOfUtc"/> for the given item and optional facility.
    /// Best-effort: when multiple facility-local versions are simultaneously
    /// Active for the same item (facility.A and facility.B both carry Active
    /// versions), the first-found version wins — callers should not rely on a
    /// deterministic tiebreaker for that overlap. When at least one facility-
    /// local Active version exists, facility-local wins over a tenant-wide
    /// Active row.
    /// </summary>
    Task<ErrorOr<ItemBomVersion>> GetActiveAsync(int itemMasterId, Guid? facilityId, DateTime asOfUtc, CancellationToken cancellationToken = default);
}
