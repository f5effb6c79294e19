/*
 * Creates a new bundle item from a user-chosen set of components and quantities, after checking
 * the input and existing orders. It rejects a name already used as an item number. It then scans
 * multi-SKU order compositions for orders with exactly the same item set and at least the chosen
 * quantity of each item. If any such order is not an exact multiple, it refuses. On success it
 * saves the parent bundle item, then reads component numbers and descriptions to build the
 * returned suggestion.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    public async Task<ErrorOr<BundleSuggestion>> CreateBundleFromSuggestionAsync(
        CreateBundleFromSuggestionRequest request,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Name))
            return Error.Validation("General.Validation", "A bundle name is required.");

        // A null list or one with fewer than two components is rejected before any database
        // access.
        if (request.Components == null || request.Components.Count < 2)
            return Error.Validation("General.Validation", "A bundle must have at least two components.");

        if (request.Components.Any(c => c.Quantity <= 0))
            return Error.Validation("General.Validation", "Component quantities must be greater than zero.");

        // The trimmed name is both the collision key and the new bundle's item number.
        var name = request.Name.Trim();

        // 1. Verify bundle number does not collide
        bool exists = await transDb.ItemMasters.AsNoTracking()
            .AnyAsync(i => i.ItemNumber == name, cancellationToken)
            .ConfigureAwait(false);

        if (exists)
            return Error.Conflict("General.Conflict", $"An item with number '{name}' already exists.");

        // Parse user's component quantities
        Dictionary<int, int> unit = request.Components.ToDictionary(c => c.ItemMasterId, c => c.Quantity);
        // Decimal copy of the quantities, used only by BuildAutoBundleItem.
        Dictionary<int, decimal> unitDecimal = unit.ToDictionary(kv => kv.Key, kv => (decimal)kv.Value);
        var itemSetKey = BundleCache.ItemSetKey(unit.Keys);

        // Scan existing orders for these items and verify evenly dividing
        var orders = await ScanMultiSkuCompositionsAsync(headerScope: null, cancellationToken)
            .ConfigureAwait(false);
        // With unit {A:2, B:3}, the order {A:4, B:6} matches, but {A:4} (different item count),
        // {A:4, B:6, C:1} (extra item) and {A:1, B:3} (too few A) do not.
        var matching = orders.Where(
            comp => comp.Count == unit.Count &&
                    comp.Keys.All(unit.ContainsKey) &&
                    unit.All(kv => comp.TryGetValue(kv.Key, out var q) && q >= kv.Value)
        ).ToList();

        // Indexing comp directly is valid because matching guarantees every key exists; {A:4, B:7}
        // fails because 7 % 3 is 1.
        bool divisibilityViolated = matching.Any(comp =>
            unit.Any(kv => comp[kv.Key] % kv.Value != 0)
        );

        if (divisibilityViolated)
            return Error.Validation("General.Validation", "The chosen quantities must evenly divide every order that uses these items.");

        // Create parent bundle item
        var parent = OrderManagementTransitionService.BuildAutoBundleItem(name, unitDecimal);
        parent.ItemDescription = name;
        transDb.ItemMasters.Add(parent);

        // Saved before the lookup below, which reads only component items.
        await transDb.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        // Look up component item details
        var itemsById = await transDb.ItemMasters.AsNoTracking()
            .Where(i => unit.Keys.Contains(i.Id))
            .Select(i => new { i.Id, i.ItemNumber, i.ItemDescription })
            .ToDictionaryAsync(
                i => i.Id,
                i => new { i.ItemNumber, i.ItemDescription },
                cancellationToken)
            .ConfigureAwait(false);

        // Components are sorted by id, and an id with no item row gets empty number and
        // description.
        return new BundleSuggestion
        {
            OrderCount = matching.Count,
            ExistingBundleItemNumber = name,
            Components = unit.OrderBy(kv => kv.Key).Select(kv => new BundleSuggestionComponent
            {
                ItemMasterId = kv.Key,
                ItemNumber = itemsById.TryGetValue(kv.Key, out var info) ? info.ItemNumber : string.Empty,
                ItemDescription = itemsById.TryGetValue(kv.Key, out var desc) ? (desc.ItemDescription ?? "") : "",
                SuggestedQuantity = kv.Value,
            }).ToList()
        };
    }
}
