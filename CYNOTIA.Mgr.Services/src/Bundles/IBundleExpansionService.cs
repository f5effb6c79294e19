using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Bundles.Models;

namespace CYNOTIA.Mgr.Services.Bundles;

/// <summary>
/// Recursive BOM expansion for pick tickets — see <see cref="ItemBom"/>,
/// <see cref="ItemBomSubstitute"/>, <see cref="PickTicketLine.ParentPickTicketLineId"/>, and
/// <see cref="PickTicketLine.BomSubstituteId"/>.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="ExpandBundleLineAsync(ItemOrderLine, PickTicket, CancellationToken)"/> produces the fully-recursive
/// component tree under a bundle <see cref="ItemOrderLine"/> for the carrying <see cref="PickTicket"/>. It performs
/// component-level availability filtering per bundle pick mode (refusing or trimming when all required slots are
/// unfillable), resolves BOM substitutes against fixed-at-creation facility and client context, and writes descendant
/// <see cref="PickTicketLine"/> rows linked through the existing
/// <see cref="PickTicketLine.ParentPickTicketLineId"/> and <see cref="PickTicketLine.BomSubstituteId"/> columns.
/// </para>
/// <para>
/// <see cref="ResolveComponentsAsync(ItemOrderLine, CancellationToken)"/> is the read-only counterpart, returning
/// the resolved per-component tree without materializing it — for pre-flight validation, eligibility checks, or
/// hypothetical-aggregate computations.
/// </para>
/// <para>
/// Carton-mode allocation cannot see free inventory (it operates on cartons), so the expansion copies the resolved
/// carton's <see cref="Mgr.Dom.Entities.Location"/> onto each descendant at creation. That lets every downstream
/// mode — delta-child carton-mode allocation included — read its descendant's <see cref="PickTicketLine.LocationId"/>
/// as it would any other line.
/// </para>
/// <para>
/// Bundles participate fully in mixed-mode orders. Different lines on the same order can declare different
/// <see cref="ItemOrder.PickMode"/> values without restriction; bundle and non-bundle lines both flow through the
/// same allocation engine without cross-contamination. A substitute chain is resolved at allocation against
/// (order.FacilityId, order.ClientId) with no widening to global substitutes or all clients.
/// </para>
/// <para>
/// Expansion is a pick-ticket-creation concern only and applies uniformly when a bundled order is partitioned for
/// fulfillment — inline split, <c>AllocationAlgorithmKind.Split</c>, or pre-wave split. Each resulting child
/// cart's bundle lines are expanded independently against that cart's own facility and the parent order's client.
/// Pick tickets created outside the pick-ticket creation path (PO-receipt, opportunistic copy paths) do not
/// trigger BOM expansion.
/// </para>
/// </remarks>
public interface IBundleExpansionService
{
    /// <summary>
    /// Expands a bundle <paramref name="itemLine"/> into the descendant <see cref="PickTicketLine"/> rows that
    /// materialize its fully-recursive component tree under <paramref name="pickTicket"/>.
    /// </summary>
    /// <param name="itemLine">The bundle order line to expand. Must have a non-null <see cref="ItemOrderLine.BundleId"/>.</param>
    /// <param name="pickTicket">The pick ticket carrying the bundle line.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>
    /// The descendant pick-ticket lines written to persistence, or:
    /// <list type="bullet">
    ///   <item><description><see cref="ErrorOr.Error.Failure"/> code <c>Bundles.AllComponentsUnfillable</c> when allocation-aware pick mode (Unit or Carton) finds no required slot fillable.</description></item>
    ///   <item><description><see cref="ErrorOr.Error.Failure"/> code <c>Bundles.PartialShort</c> when allocation-aware pick mode (Unit or Carton) finds some but not all required slots fillable. Carton-mode ship-complete is satisfied by this repackaging path; <see cref="ErrorOr.Error.CustomType"/> discriminates for callers that need the shortfall breakdown.</description></item>
    ///   <item><description><see cref="ErrorOr.Error.Unexpected"/> on defensive internal-error paths (missing order, undersized result, etc.).</description></item>
    /// </list>
    /// </returns>
    Task<ErrorOr<IReadOnlyList<PickTicketLine>>> ExpandBundleLineAsync(
        ItemOrderLine itemLine,
        PickTicket pickTicket,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolves the descendant-component tree for a bundle <paramref name="itemLine"/> without materializing.
    /// </summary>
    /// <param name="itemLine">The bundle order line to resolve.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>
    /// The recursive component tree as <see cref="ResolvedBundleComponent"/> nodes, or <see cref="ErrorOr.Error.Failure"/>
    /// code <c>Bundles.UnitAvailabilityTrimMixedParents</c> when allocation-aware pick mode (Unit or Carton) hits a parent
    /// component where some contributions resolved fillable and other same-(parent, Item) contributions did not (trim is
    /// not safe without inventing framing). Returns <see cref="ErrorOr.Error.Failure"/> with code
    /// <c>Bundles.EmptyTreeAfterFiltering</c> when availability filtering removes every required top-level component
    /// under Unit mode. Returns <see cref="ErrorOr.Error.Failure"/> with code <c>Bundles.NoComponents</c> when the
    /// bundle has no BOM declarations under the order's facility and client, and <see cref="ErrorOr.Error.Unexpected"/>
    /// when the bundle is not associated with a child ItemOrder, when a declared component Item has no matching order
    /// line, or when a substitute callback fails.
    /// </returns>
    Task<ErrorOr<IReadOnlyList<ResolvedBundleComponent>>> ResolveComponentsAsync(
        ItemOrderLine itemLine,
        CancellationToken cancellationToken = default);
}
