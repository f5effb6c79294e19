using ErrorOr;
using System;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.ItemBoms.Models;

namespace CYNOTIA.Mgr.Services.ItemBoms;

/// <summary>
/// Multipliers compound down the tree; for example, 2 per parent and 3 per child gives 6 of the
/// grandchild per root unit.
/// </summary>
public interface IResolveBomService
{
    /// <summary>
    /// Walks the BOM tree starting at the Active version of
    /// <paramref name="itemMasterId"/> (looked up by IId against the Active
    /// row). Multipliers compound down the path; no replenishment overshoot.
    /// </summary>
    Task<ErrorOr<ResolvedBom>> ResolveAsync(int itemMasterId, Guid? facilityId, DateTime asOfUtc, CancellationToken cancellationToken = default);

    /// <summary>
    /// Same as <see cref="ResolveAsync"/> but starts at an explicit version
    /// GUID instead of looking up the Active row by item master IId. Required
    /// when the caller needs to resolve a specific version that is not
    /// (yet) Active — e.g. staging a Draft pickup latch via
    /// <c>StagingService.ResolvePickingBomAsync</c>. Routes that DO have an
    /// item master and want the in-force version should use
    /// <see cref="ResolveAsync"/>.
    /// </summary>
    Task<ErrorOr<ResolvedBom>> ResolveFromVersionAsync(Guid rootVersionId, Guid? facilityId, DateTime asOfUtc, CancellationToken cancellationToken = default);
}
