/*
 * Turns a bundle order line into its leaf components and their quantities. ResolveAsync checks the
 * line and resolves the root BOM, then ExpandAsync walks nested bundles depth first and sums each
 * leaf's quantity per bundle unit into a shared dictionary. ExpandBundleLineAsync writes and saves
 * one pick ticket line per leaf, while ResolveComponentsAsync returns the same leaves without
 * writing anything. A path list of item ids, pushed and popped around each recursion, lets the
 * walk refuse bundles that contain each other.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Bundles.Models;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.ItemBoms.Models;

namespace CYNOTIA.Mgr.Services.Bundles;

/// <summary>
/// Default implementation of IBundleExpansionService. The bundle's BOM is the version pinned on the
/// order line, else the one active now; a component that is itself a bundle is expanded through its
/// own active BOM, and quantities multiply down the tree.
/// </summary>
public class BundleExpansionService : IBundleExpansionService
{
    private readonly ManagerContext _db;
    private readonly IResolveBomService _resolveBomService;

    public BundleExpansionService(ManagerContext db, IResolveBomService resolveBomService)
    {
        _db = db;
        _resolveBomService = resolveBomService;
    }

    /// <summary>
    /// Writes one pick ticket line per leaf component, for the line's quantity times the leaf's
    /// quantity per bundle unit, rounded up.
    /// </summary>
    public async Task<ErrorOr<IReadOnlyList<PickTicketLine>>> ExpandBundleLineAsync(
        ItemOrderLine itemLine,
        PickTicket pickTicket,
        CancellationToken cancellationToken = default)
    {
        var resolved = await ResolveAsync(itemLine, cancellationToken).ConfigureAwait(false);
        if (resolved.IsError)
            return resolved.Errors;

        // versionId is the root BOM's version, and it is stamped as the origin of every line,
        // including leaves reached through nested bundles, whose own versions are not recorded.
        var (versionId, components) = resolved.Value;
        // One timestamp is used for every line, so created and updated times are equal across the
        // whole expansion.
        var now = DateTime.UtcNow;
        // Each generated line copies the order line's number, status, lot, serial and colours;
        // only the id, item and quantity differ between them.
        var lines = components.Select(c => new PickTicketLine
        {
            Id = Guid.CreateVersion7(),
            LineNumber = itemLine.LineNumber,
            Quantity = BomComponentQuantity.ForLineQuantity(c.QuantityPerBundleUnit, itemLine.Quantity),
            PickStatus = itemLine.PickStatus,
            Notes = itemLine.Notes,
            BgColor = itemLine.BgColor,
            FgColor = itemLine.FgColor,
            OrderLineId = itemLine.Id,
            PickTicketId = pickTicket.Id,
            ItemMasterId = c.LeafItemMasterId,
            LotId = itemLine.LotId,
            SerialId = itemLine.SerialId,
            OriginatingItemBomVersionId = versionId,
            IsBundleComponent = true,
            CreatedDateTime = now,
            UpdatedDateTime = now
        }).ToList();

        // The lines are saved here, so the caller gets persisted rows; a save failure throws
        // instead of coming back as an ErrorOr error.
        _db.PickTicketLines.AddRange(lines);
        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return lines;
    }

    public async Task<ErrorOr<IReadOnlyList<ResolvedBundleComponent>>> ResolveComponentsAsync(
        ItemOrderLine itemLine,
        CancellationToken cancellationToken = default)
    {
        var resolved = await ResolveAsync(itemLine, cancellationToken).ConfigureAwait(false);
        if (resolved.IsError)
            return resolved.Errors;

        return resolved.Value.Components.ToList();
    }

    private async Task<ErrorOr<(Guid VersionId, IReadOnlyList<ResolvedBundleComponent> Components)>> ResolveAsync(
        ItemOrderLine itemLine,
        CancellationToken cancellationToken)
    {
        // Only the snapshot taken on the order line is checked, not the item's current fulfillment
        // type, and a line with no item is refused as well.
        if (itemLine.ItemMasterId is not { } itemMasterId || itemLine.FulfillmentTypeSnapshot != FulfillmentType.Bundle)
            return Error.Validation("Bundles.NotABundle", $"Order line {itemLine.Id} is not a bundle line.");

        // A single asOf is shared by the whole tree, so the root and nested BOMs are resolved as
        // of the same instant.
        var asOf = DateTime.UtcNow;
        var root = itemLine.SourceItemBomVersionId is { } pinned
            ? await _resolveBomService.ResolveFromVersionAsync(pinned, null, asOf, cancellationToken).ConfigureAwait(false)
            : await _resolveBomService.ResolveAsync(itemMasterId, null, asOf, cancellationToken).ConfigureAwait(false);
        // Any resolve error is replaced by a single NoComponents failure, and the resolver's own
        // errors are dropped.
        if (root.IsError)
            return Error.Failure("Bundles.NoComponents", $"Bundle item {itemMasterId} has no BOM to expand.");

        var leaves = new Dictionary<int, decimal>();
        // path starts with the root item, so a nested bundle that contains the root is reported as
        // a cycle.
        var path = new List<int> { itemMasterId };
        // The root is expanded with a multiplier of one, so leaf quantities come out per single
        // bundle unit.
        var expansion = await ExpandAsync(root.Value, decimal.One, asOf, path, leaves, cancellationToken).ConfigureAwait(false);
        if (expansion.IsError)
            return expansion.Errors;

        // A BOM with no components, at any depth, yields no leaves and fails here.
        if (leaves.Count == 0)
            return Error.Failure("Bundles.NoComponents", $"Bundle item {itemMasterId} has no components.");

        return (root.Value.SourceItemBomVersionId,
            leaves.Select(l => new ResolvedBundleComponent(l.Key, l.Value)).ToList());
    }

    private async Task<ErrorOr<Success>> ExpandAsync(
        ResolvedBom bom,
        decimal multiplier,
        DateTime asOf,
        List<int> path,
        Dictionary<int, decimal> leaves,
        CancellationToken cancellationToken)
    {
        // One query per BOM level finds which components are bundles, rather than one query per
        // component.
        var componentIds = bom.Components.Select(c => c.ItemMasterId).ToList();
        var bundleIds = await _db.ItemMasters.AsNoTracking()
            .Where(i => componentIds.Contains(i.Id) && i.FulfillmentType == FulfillmentType.Bundle)
            .Select(i => i.Id)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        foreach (var component in bom.Components)
        {
            // Example: if the root lists 2 of bundle B and B lists 3 of item X, X gets 2 × 3 = 6
            // per bundle unit, and a second X elsewhere in the tree adds to that total.
            var quantity = component.EffectiveQuantity * multiplier;
            if (!bundleIds.Contains(component.ItemMasterId))
            {
                leaves[component.ItemMasterId] = leaves.GetValueOrDefault(component.ItemMasterId) + quantity;
                continue;
            }

            // path holds only the current branch, so the same nested bundle may appear in two
            // sibling branches without being called a cycle.
            if (path.Contains(component.ItemMasterId))
                return Error.Failure("Bundles.Cycle", $"Bundles contain each other: {string.Join(" -> ", path.Append(component.ItemMasterId))}.");

            // Nested bundles always use the BOM active at asOf; a pinned version applies only to
            // the root.
            var nested = await _resolveBomService.ResolveAsync(component.ItemMasterId, null, asOf, cancellationToken).ConfigureAwait(false);
            if (nested.IsError)
                return Error.Failure("Bundles.NoComponents", $"Nested bundle item {component.ItemMasterId} has no BOM to expand.");

            path.Add(component.ItemMasterId);
            var result = await ExpandAsync(nested.Value, quantity, asOf, path, leaves, cancellationToken).ConfigureAwait(false);
            // The pop runs before the error check, so path is restored to the current branch
            // whether the recursion succeeded or not.
            path.RemoveAt(path.Count - 1);
            // The first error stops the walk; the partly filled leaves dictionary is local to
            // ResolveAsync and is discarded with it.
            if (result.IsError)
                return result.Errors;
        }

        return Result.Success;
    }
}
