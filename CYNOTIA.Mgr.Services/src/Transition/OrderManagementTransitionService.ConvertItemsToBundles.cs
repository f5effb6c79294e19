/*
 * Converts a batch of items into bundles, or re-syncs items that already are bundles, and tallies
 * each input's outcome in a BundleConversionResult. One query loads the id and fulfillment type
 * for every parent and component number. A second loads the parent ids of active BOMs with the
 * default facility, so the loop makes no lookups by number. Each input is validated and
 * deduplicated by item id, then either converted through ConvertItemToBundleAsync or kept as a
 * bundle, and in both cases its order lines are re-snapshotted. Failures are counted and recorded
 * per input rather than stopping the batch.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Dapper;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Services.ItemBoms.Models;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    public async Task<ErrorOr<BundleConversionResult>> ConvertItemsToBundlesAsync(
        IReadOnlyList<BundleConversionInput> conversions,
        string updatedBy, bool dryRun,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(updatedBy)) return TransitionErrors.UserRequired;
        var result = new BundleConversionResult { DryRun = dryRun };
        // A null or empty batch returns a result with zero counts and DryRun set, but a blank
        // updatedBy is rejected first.
        if (conversions == null || conversions.Count == 0) return result;

        // Parent and component numbers are trimmed, blanks are dropped and duplicates are removed
        // without regard to case, so "A1", " a1 " and null collapse to the single entry "A1".
        var lookupNumbers = conversions.SelectMany(c => (c.Components ?? []).Select(x => x.ItemNumber).Append(c.ItemNumber))
            .Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var itemInfo = await _context.ItemMasters.AsNoTracking()
            .Where(i => lookupNumbers.Contains(i.ItemNumber))
            .Select(i => new { i.Id, i.ItemNumber, i.FulfillmentType })
            .ToDictionaryAsync(i => i.ItemNumber, i => (i.Id, i.FulfillmentType), StringComparer.OrdinalIgnoreCase, cancellationToken).ConfigureAwait(false);
        // Only active BOMs with the default FacilityId count as an existing bundle structure.
        var bomParentIds = await _context.ItemBoms.AsNoTracking().Where(b => b.IsActive && b.FacilityId == default)
            .Select(b => b.ItemMasterId).ToHashSetAsync(cancellationToken).ConfigureAwait(false);

        // Holds item ids already handled, so a repeated number in any casing counts as Skipped
        // instead of being converted twice.
        var processedItems = new HashSet<int>();
        foreach (var conversion in conversions)
        {
            result.TotalProcessed++;
            try
            {
                var itemNumber = conversion.ItemNumber?.Trim() ?? string.Empty;
                if (itemNumber.Length == 0) { result.Errored++; result.Errors.Add("Missing item number."); continue; }

                if (!itemInfo.TryGetValue(itemNumber, out var info)) { result.Errored++; result.Errors.Add($"{itemNumber}: item not found."); continue; }
                if (!processedItems.Add(info.Id)) { result.Skipped++; continue; }

                if (info.FulfillmentType is not (FulfillmentType.Item or FulfillmentType.Bundle))
                { result.Errored++; result.Errors.Add($"{itemNumber}: is a {info.FulfillmentType}, not a plain item; not converting."); continue; }

                // Already a bundle: nothing to convert, just re-sync its existing child lines.
                if (info.FulfillmentType == FulfillmentType.Bundle && bomParentIds.Contains(info.Id))
                {
                    // The active BOM is read even in a dry run to confirm it can be read, but its
                    // id is passed on only outside a dry run; such items count as Skipped, not
                    // Converted.
                    var activeBom = await _itemBomService.GetActiveAsync(info.Id, null, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
                    if (activeBom.IsError) { result.Errored++; result.Errors.Add($"{itemNumber}: already a bundle but its active BOM could not be read - {activeBom.Errors[0].Description}"); continue; }
                    result.Skipped++;
                    await ResnapshotOrderLinesToBundleAsync(info.Id, itemNumber, dryRun ? null : activeBom.Value.Id, updatedBy, result, cancellationToken).ConfigureAwait(false);
                    continue;
                }

                // BuildDraftComponents reports problems through buildError, and a non-null error
                // stops this input before anything is written.
                var draftComponents = BuildDraftComponents(conversion.Components, info.Id, itemInfo, out var buildError);
                if (buildError != null) { result.Errored++; result.Errors.Add($"{itemNumber}: {buildError}"); continue; }

                Guid? bomId = null;
                if (!dryRun)
                {
                    var convertResult = await ConvertItemToBundleAsync(info.Id, info.FulfillmentType, draftComponents, updatedBy, cancellationToken).ConfigureAwait(false);
                    if (convertResult.IsError) { result.Errored++; foreach (var e in convertResult.Errors) result.Errors.Add($"{itemNumber}: {e.Description}"); continue; }
                    bomId = convertResult.Value;
                }
                // In a dry run, Converted counts items that passed validation and would be
                // converted, and bomId stays null.
                result.Converted++;
                await ResnapshotOrderLinesToBundleAsync(info.Id, itemNumber, dryRun ? null : bomId, updatedBy, result, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // An exception ends only the current input; the untrimmed ItemNumber is reported
                // because the failure may have come before trimming.
                result.Errored++;
                result.Errors.Add($"{conversion.ItemNumber}: {ex.Message}");
                _logger.LogError(ex, "Failed to convert item {ItemNumber} to bundle", conversion.ItemNumber);
            }
        }
        return result;
    }
}
