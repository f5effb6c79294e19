using ErrorOr;
using CYNOTIA.Mgr.Services.Assembly.Models;

namespace CYNOTIA.Mgr.Services.Assembly;

/// <summary>
/// Scan-driven assembly work. A scan resolves the driving cart or pallet run, or returns open runs
/// for disambiguation when nothing matches. Serial and lot resolution return FK ids for the
/// act-input contract.
/// </summary>
public interface IAssemblyService
{
    /// <summary>
    /// Resolves the in-progress production run on the operator's WorkStation from camera
    /// scan data and builds a complete <see cref="AssemblyWorkItem"/>. Header fields populated
    /// from the production run; each <see cref="AssemblyWorkItem.Lines"/> bucket includes
    /// per-line id / barcode / serial / lot / UOM / TotalQuantityWithTolerance — no derivation
    /// or line-search logic on the client.
    /// </summary>
    /// <remarks>
    /// The <paramref name="scanData"/> drives scan correlation:
    /// <list type="bullet">
    /// <item>When it matches an open full-cart <see cref="Mgr.Dom.Entities.ProductionRunCart"/>, the
    /// run is driven by the cart with the matched cart scoping the work item.</item>
    /// <item>When it matches an open full-cart run but no active assignment exists yet, the
    /// cart is auto-assigned and the matched cart scopes the work item from scan zero.</item>
    /// <item>When it matches an open pallet run (located in physical inventory), the pallet
    /// is the driver and cart scoping is skipped.</item>
    /// <item>When it matches no open run, <see cref="AssemblyWorkItem.OpenRuns"/> carries the
    /// disambiguation list of candidates so the client can prompt the user.</item>
    /// </list>
    /// </remarks>
    /// <param name="userId">Acting user.</param>
    /// <param name="facilityId">Facility scope.</param>
    /// <param name="scanData">Raw barcode / cart-label / pallet-sscc string from the WOSCAM.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    Task<ErrorOr<AssemblyWorkItems>> GetAssemblyWorkItemsAsync(int userId, Guid facilityId, string scanData, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds the camera grid's <em>Production Line</em> inventory section (R0185248 §3.3.4 /
    /// R0186736) for the in-progress assembly WorkItem on a work station: the serialized rows that
    /// are physically <b>on the line</b> (inside the cart, in the driving pallet's stack, or seeded),
    /// classed up front as allocated-on-line (when <paramref name="cartId"/> is supplied),
    /// unallocated-cart (physically on the cart, no allocation), or unitConsumed (consumed while
    /// <em>off</em> the line — the exception group), plus the overall quantityOnLine total and the
    /// separate unitsDissolved figure.
    /// </summary>
    /// <remarks>
    /// The driver is the active work item on the work station — a full-cart run's cart, else a
    /// pallet run's pallet. The caller passes its identity directly: the <see cref="AssemblyRowGroup.classification"/> keys off allocation/cart membership, not a
    /// driver-kind discriminator. Non-serialized lines are out of scope (by-count, no per-unit rows).
    /// </remarks>
    /// <param name="productionRunLineId">The line on the run whose section is being built.</param>
    /// <param name="cartId">The driving cart's id, or <c>null</c> when the driver is a pallet run.</param>
    /// <param name="workStationId">The operator's work station (reserved context).</param>
    /// <param name="cancellationToken">Cancellation.</param>
    Task<ErrorOr<ProductionLineInventory>> GetProductionLineInventoryAsync(Guid productionRunLineId, int? cartId, Guid? workStationId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Binds a SERIAL scanned from the WOSCAM camera to its owning <see cref="Mgr.Dom.Entities.Serial"/> row —
    /// the 1:1 scan-resolution contract a SERIAL camera match needs before the act can address the unit
    /// (R0098265 + R0109074 Pass 1). Returns the <see cref="Mgr.Dom.Entities.Serial.Id"/> FK that scanned-unit
    /// rows and the act-input contract carry.
    /// </summary>
    /// <param name="serialNumber">The scanned serial number (camera-normalized, already stripped if a wrapped GS1/SSCC payload).</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>
    /// <see cref="Error.NotFound"/> when no Serial row exists for the number; the owning Serial's FK Id
    /// otherwise — the scanned unit the act then operates on.
    /// </returns>
    Task<ErrorOr<int>> ResolveSerialAsync(string serialNumber, CancellationToken cancellationToken = default);

    /// <summary>
    /// Binds a LOT scanned from the WOSCAM camera to its owning <see cref="Mgr.Dom.Entities.Lot"/> row —
    /// the 1:1 scan-resolution contract a LOT camera match needs before the act can address the lot
    /// (R0098265 + R0109074 Pass 1). Returns the <see cref="Mgr.Dom.Entities.Lot.Id"/> FK that scanned-unit
    /// rows and the act-input contract carry.
    /// </summary>
    /// <param name="lotNumber">The scanned lot number (GS1-128 lot literal).</param>
    /// <param name="expirationDate">The GS1-128 expiration (≈ the date form of CYNOTIA <c>Date1</c>), or <c>null</c> for a non-expiry lot.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>
    /// <see cref="Error.NotFound"/> when no Lot row exists for the lot number; the owning Lot's FK Id
    /// otherwise — the scanned unit the act then operates on.
    /// </returns>
    Task<ErrorOr<int>> ResolveOrCreateLotAsync(string lotNumber, DateTime? expirationDate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads a <see cref="Mgr.Dom.Entities.ProductionRun"/> by its primary key — including
    /// against runs in <see cref="Mgr.Dom.Entities.Enums.ProductionRunStatuses.Staged"/> state, which
    /// don't surface through scan-data driver lookup until production starts. Used by the
    /// management-plane advance-allocation flow to build the pallet node (and the cart node
    /// once a cart is assigned) of an assembly <c>WorkItem</c>. Returns <see cref="Error.NotFound"/>
    /// when no run carries the supplied id.
    /// </summary>
    Task<ErrorOr<AssemblyWorkItem>> GetProductionRunWorkItemAsync(Guid runId, CancellationToken cancellationToken = default);
}
