using ErrorOr;
using System;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Items.Conversion.Models;

namespace CYNOTIA.Mgr.Services.Items.Conversion;

/// <summary>
/// Converts items to bundles and re-snapshots open order lines.
/// </summary>
public interface IItemBundleConversionService
{
    Task<ErrorOr<ConvertItemToBundleResult>> ConvertToBundleAsync(
        ConvertItemToBundle data,
        string updatedBy,
        CancellationToken cancellationToken = default);

    // Recomputes OrderDetailBundleComponent rows for eligible lines on non-shipped non-cancelled
    // orders (ShipDate nil), scoped to the target bundle item master and optional BOM pinning.
    // Skips picked bundle work units (Picked or Verified status). dryRun returns counts without writing.
    // Logs one Event/EventLog per order whose lines changed (including counts).
    Task<ErrorOr<BundleOrderLineResnapshotResult>> ApplyBundleSnapshotToOrderLinesAsync(
        int itemMasterId,
        Guid? bomVersionId,
        string updatedBy,
        bool dryRun,
        CancellationToken cancellationToken = default);
}
