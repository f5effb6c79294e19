/*
 * Turns a plain item master into a bundle with a one-output bill of components, and applies a
 * bundle's bill to order lines. ConvertToBundleAsync checks the user and the item: it must be a
 * plain item with no inventory. It merges the requested components through ResolveComponentsAsync,
 * and then either previews the order lines as a dry run or switches the item to a bundle and saves
 * the active bill through the bill service. If that save fails, RestoreItemShapeAsync writes the
 * item's earlier fulfillment type and make/buy policy back. Both public methods pass the item id,
 * item number and bill version id to ResnapshotOrderLinesAsync. FindResnapshotBlocker gives the
 * reason a single order line cannot take a new snapshot.
 */
using System.Linq;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.ItemBoms.Models;
using CYNOTIA.Mgr.Services.Items.Conversion.Models;

namespace CYNOTIA.Mgr.Services.Items.Conversion;

public partial class ItemBundleConversionService : IItemBundleConversionService
{
    /// <summary>
    /// Used for no-tracking reads and for ExecuteUpdateAsync updates, which run at once and bypass
    /// change tracking.
    /// </summary>
    private ManagerContext _dbContext;
    private IItemBomService _itemBomService;

    private const int _orderLineChunkSize = 200;

    public ItemBundleConversionService(ManagerContext db,
        IItemBomService itemBomService)
    {
        _dbContext = db;
        _itemBomService = itemBomService;
    }

    /// <summary>
    /// Returns an error for a blank user, a missing item, an item that is not a plain item, an item
    /// with inventory, component problems or a failed bill save; otherwise it returns the filled
    /// result.
    /// </summary>
    public async Task<ErrorOr<ConvertItemToBundleResult>> ConvertToBundleAsync(
        ConvertItemToBundle data,
        string updatedBy,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return ItemBundleConversionErrors.UserRequired;
        }

        // Reads only what the checks need, with inventory presence as an Any() test;
        // FulfillmentType and MakeBuyPolicy read here are the values a failed save restores.
        var item = await _dbContext.ItemMasters
            .AsNoTracking()
            .Where(i => i.Id == data.ItemMasterId)
            .Select(i => new
            {
                i.Id,
                i.ItemNumber,
                i.FulfillmentType,
                i.MakeBuyPolicy,
                HasInventory = i.Inventories.Any()
            })
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        if (item == null)
        {
            return ItemBundleConversionErrors.ItemMasterNotFound(data.ItemMasterId);
        }

        // Only FulfillmentType.Item passes, so a second conversion of the same item returns
        // NotAPlainItem.
        if (item.FulfillmentType != FulfillmentType.Item)
        {
            return ItemBundleConversionErrors.NotAPlainItem(item.ItemNumber, item.FulfillmentType);
        }

        if (item.HasInventory)
        {
            return ItemBundleConversionErrors.ItemHasInventory(item.ItemNumber);
        }

        var resolved = await ResolveComponentsAsync(
                item.Id,
                data.Components,
                cancellationToken)
            .ConfigureAwait(false);

        if (resolved.IsError)
        {
            return resolved.Errors;
        }

        // ComponentCount is the number of merged components: entries A×2, a×3 and B×1 give 2.
        var result = new ConvertItemToBundleResult
        {
            DryRun = data.DryRun,
            ItemMasterId = item.Id,
            ItemNumber = item.ItemNumber,
            ComponentCount = resolved.Value.Count
        };

        // A dry run writes nothing: no bill version exists yet, so null is passed with dryRun
        // true.
        if (data.DryRun)
        {
            result.OrderLines = await ResnapshotOrderLinesAsync(
                    item.Id,
                    item.ItemNumber,
                    null,
                    updatedBy,
                    dryRun: true,
                    cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            return result;
        }

        // The item is switched to a bundle before the bill is saved; if saving fails or throws,
        // RestoreItemShapeAsync writes back the values read at the start. ExecuteUpdateAsync runs
        // immediately, outside any change tracking, so this is a compensating update rather than a
        // rollback.
        await _dbContext.ItemMasters
            .Where(i => i.Id == item.Id)
            .ExecuteUpdateAsync(
                x => x.SetProperty(i => i.FulfillmentType, FulfillmentType.Bundle)
                    .SetProperty(i => i.MakeBuyPolicy, MakeBuyPolicy.BuyOnly)
                    .SetProperty(i => i.UpdatedBy, updatedBy)
                    .SetProperty(i => i.UpdatedDateTime, DateTime.UtcNow),
                cancellationToken)
            .ConfigureAwait(false);

        ErrorOr<Guid> bomResult;
        try
        {
            // No facility is given, with an output of 1 and a yield of 1.0, so the component
            // quantities make exactly one bundle.
            bomResult = await _itemBomService.SetActiveAsync(
                new SetActiveItemBom
                {
                    ItemMasterId = item.Id,
                    FacilityId = null,
                    OutputQuantity = 1,
                    Yield = 1.0m,
                    Notes = data.Notes,
                    Components = resolved.Value
                },
                cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // A save that throws (a cancelled request included) is restored too, without the
            // request's token so that a cancellation does not stop the restore.
            await RestoreItemShapeAsync(
                    item.Id,
                    item.FulfillmentType,
                    item.MakeBuyPolicy,
                    updatedBy,
                    CancellationToken.None)
                .ConfigureAwait(false);

            // The restore runs first, then the original exception is rethrown unchanged.
            throw;
        }

        // An error result is not an exception, so it needs its own restore before its errors are
        // returned.
        if (bomResult.IsError)
        {
            await RestoreItemShapeAsync(
                    item.Id,
                    item.FulfillmentType,
                    item.MakeBuyPolicy,
                    updatedBy,
                    cancellationToken)
                .ConfigureAwait(false);

            return bomResult.Errors;
        }

        // The new bill version id is returned to the caller and is also the version applied to
        // order lines below.
        result.ItemBomVersionId = bomResult.Value;

        // Order lines are touched only on request; otherwise OrderLines keeps its default.
        if (data.ApplyToAvailableOrderLines)
        {
            result.OrderLines = await ResnapshotOrderLinesAsync(
                    item.Id,
                    item.ItemNumber,
                    bomResult.Value,
                    updatedBy,
                    dryRun: false,
                    cancellationToken: cancellationToken)
                .ConfigureAwait(false);
        }

        return result;
    }

    /// <summary>
    /// Reads only the item number, so the item's fulfillment type is not checked here.
    /// </summary>
    public async Task<ErrorOr<BundleOrderLineResnapshotResult>> ApplyBundleSnapshotToOrderLinesAsync(
        int itemMasterId,
        Guid? bomVersionId,
        string updatedBy,
        bool dryRun,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return ItemBundleConversionErrors.UserRequired;
        }

        var itemNumber = await _dbContext.ItemMasters
            .AsNoTracking()
            .Where(i => i.Id == itemMasterId)
            .Select(i => i.ItemNumber)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        if (itemNumber == null)
        {
            return ItemBundleConversionErrors.ItemMasterNotFound(itemMasterId);
        }

        // A real run without a version id uses the active bill as of now, with no facility. A dry
        // run keeps the null id.
        if (bomVersionId == null && !dryRun)
        {
            var bom = await _itemBomService.GetActiveAsync(itemMasterId, null, DateTime.UtcNow, cancellationToken)
                .ConfigureAwait(false);

            if (bom.IsError)
            {
                // Any error from GetActiveAsync becomes ActiveBomNotFound, and its own errors are
                // dropped.
                return ItemBundleConversionErrors.ActiveBomNotFound($"{itemNumber}");
            }

            bomVersionId = bom.Value.Id;
        }

        var result = await ResnapshotOrderLinesAsync(
                itemMasterId,
                itemNumber,
                bomVersionId,
                updatedBy,
                dryRun,
                cancellationToken)
            .ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Builds the draft bill lines from the request, or returns the first error found.
    /// </summary>
    private async Task<ErrorOr<List<DraftItemBomComponent>>> ResolveComponentsAsync(
        int itemMasterId,
        IReadOnlyList<ConvertItemToBundleComponent> components,
        CancellationToken cancellationToken)
    {
        // Entries with a blank number or a quantity of zero or less are dropped without error. The
        // remaining numbers are trimmed before lookup and merging.
        var pairs = components
            .Where(c => !string.IsNullOrWhiteSpace(c.ItemNumber) && c.Quantity > 0)
            .Select(c => new
            {
                ItemNumber = c.ItemNumber.Trim(),
                c.Quantity
            })
            .ToList();

        if (pairs.Count == 0)
        {
            return ItemBundleConversionErrors.NoComponents;
        }

        // Each number is looked up once, whatever its case.
        var lookupNumbers = pairs
            .Select(c => c.ItemNumber)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // The lookup dictionary ignores case, so a request for "ab-1" finds the stored item
        // "AB-1".
        var lookup = await _dbContext.ItemMasters
            .AsNoTracking()
            .Where(i => lookupNumbers.Contains(i.ItemNumber))
            .Select(i => new
            {
                i.Id,
                i.ItemNumber
            })
            .ToDictionaryAsync(
                i => i.ItemNumber,
                i => i.Id,
                StringComparer.OrdinalIgnoreCase,
                cancellationToken)
            .ConfigureAwait(false);

        // Quantities are keyed by component id, and componentIds keeps the order in which each id
        // first appears.
        var quantities = new Dictionary<int, decimal>();
        var componentIds = new List<int>();

        foreach (var pair in pairs)
        {
            // One unknown number fails the whole request, and none of the other components are
            // kept.
            if (!lookup.TryGetValue(pair.ItemNumber, out var componentId))
            {
                return ItemBundleConversionErrors.ComponentNotFound(pair.ItemNumber);
            }

            if (componentId == itemMasterId)
            {
                continue; // a bundle cannot contain itself
            }

            // Entries that reach the same item are summed: "ab-1" with quantity 2 and "AB-1" with
            // quantity 3 give one component with quantity 5.
            if (quantities.TryGetValue(componentId, out var existing))
            {
                quantities[componentId] = existing + pair.Quantity;
            }
            else
            {
                quantities[componentId] = pair.Quantity;
                componentIds.Add(componentId);
            }
        }

        // Reached when every kept entry named the item being converted.
        if (componentIds.Count == 0)
        {
            return ItemBundleConversionErrors.NoComponentsAfterSelfReference;
        }

        // Sequences start at 1 in first-seen order: ids [7, 4] become sequence 1 for 7 and 2 for
        // 4.
        var result = componentIds
            .Select((id, index) => new DraftItemBomComponent
            {
                Sequence = index + 1,
                ItemMasterId = id,
                Quantity = quantities[id]
            })
            .ToList();

        return result;
    }

    /// <summary>
    /// Writes the given fulfillment type and policy back. UpdatedBy and UpdatedDateTime are set to
    /// this restore, not returned to their earlier values.
    /// </summary>
    private async Task RestoreItemShapeAsync(int itemMasterId,
        FulfillmentType fulfillmentType,
        MakeBuyPolicy makeBuyPolicy,
        string updatedBy,
        CancellationToken cancellationToken)
    {
        await _dbContext.ItemMasters
            .Where(i => i.Id == itemMasterId)
            .ExecuteUpdateAsync(
                x => x.SetProperty(i => i.FulfillmentType, fulfillmentType)
                    .SetProperty(i => i.MakeBuyPolicy, makeBuyPolicy)
                    .SetProperty(i => i.UpdatedBy, updatedBy)
                    .SetProperty(i => i.UpdatedDateTime, DateTime.UtcNow),
                cancellationToken)
            .ConfigureAwait(false);
    }

    // The first reason an order line cannot take a new bundle snapshot, or null when it can.
    private static string? FindResnapshotBlocker(ItemOrderLine line)
    {
        // Any pick status other than NotPicked blocks the line.
        if (line.PickStatus != PickStatus.NotPicked)
        {
            return $"order line pick status is {line.PickStatus}.";
        }

        // Short may be null. Only shorts already performed block the line; a short record with
        // none performed does not.
        var lineShort = line.Short;

        if (lineShort != null && lineShort.ShortsPerformed.Count > 0)
        {
            return "order line has short picks performed against it.";
        }

        // Pick ticket lines are checked in order, and within each the checks run in a fixed order.
        // So an active line that also has picks reports only that it is active.
        foreach (var pickTicketLine in line.PickTicketLines)
        {
            if (pickTicketLine.PickActive)
            {
                return $"pick ticket {pickTicketLine.PickTicket.PickTicketNumber} line {pickTicketLine.LineNumber} is active on a device.";
            }

            // The test is on the summed quantity, so picks that total zero do not block.
            if (pickTicketLine.Picks.Sum(p => p.Quantity) > 0)
            {
                return $"pick ticket {pickTicketLine.PickTicket.PickTicketNumber} line {pickTicketLine.LineNumber} has picks against it.";
            }

            if (pickTicketLine.ConsolidationLines.Count > 0)
            {
                return $"pick ticket {pickTicketLine.PickTicket.PickTicketNumber} line {pickTicketLine.LineNumber} has pack activity.";
            }

            // A completed ticket is reported only after that line's own checks pass.
            if (pickTicketLine.PickTicket.Status == PickTicketStatus.Complete)
            {
                return "pick ticket " + pickTicketLine.PickTicket.PickTicketNumber + " is complete.";
            }
        }

        // Also returned for a line with no pick ticket lines.
        return null;
    }
}
