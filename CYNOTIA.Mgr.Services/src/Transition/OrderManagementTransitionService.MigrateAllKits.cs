using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// Migrates every enabled kit and returns a tally. Only a blank updatedBy is rejected up front,
    /// and one failing kit never stops the rest.
    /// </summary>
    public async Task<ErrorOr<SyncResult>> MigrateAllKits(
        string updatedBy,
        CancellationToken cancellationToken = default
    )
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
            return TransitionErrors.UserRequired;

        var result = new SyncResult();

        // AsSplitQuery loads kits and their items in separate SQL queries, so kit rows are not
        // repeated once per item.
        var kits = await manCon
            .Kits.Where(k => k.Enabled)
            .Include(k => k.Items)
            .AsSplitQuery()
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // With no enabled kits, the other lookups and the save are skipped, and the empty result
        // still gets a completion time.
        if (kits.Count == 0)
        {
            result.CompletedUtc = DateTime.UtcNow;
            return result;
        }

        // Resolve parent kit ItemMasters by ItemNumber (kit number)
        var kitNumbers = kits.Where(k => !string.IsNullOrWhiteSpace(k.KitNumber))
            .Select(k => k.KitNumber.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Both the plain kit number and its bundle-parent variant are looked up.
        var lookupNumbers = kitNumbers
            .Concat(kitNumbers.Select(n => n + _bundleParentSuffix))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        var itemMasters = await manCon
            .ItemMasters.Where(i => lookupNumbers.Contains(i.ItemNumber))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // ToDictionary throws if two item numbers differ only by case. That happens outside the
        // per-kit try, so the whole call fails.
        var itemMasterByNumber = itemMasters.ToDictionary(
            i => i.ItemNumber,
            StringComparer.OrdinalIgnoreCase
        );

        // Bulk-resolve IsPhantom for all component item masters referenced anywhere in these kits
        var componentItemIds = kits.SelectMany(k => k.Items)
            .Where(ki => ki.ItemMasterId.HasValue)
            .Select(ki => ki.ItemMasterId!.Value)
            .Distinct()
            .ToList();

        // With no component ids, the database round trip is skipped.
        var phantomByItemId = componentItemIds.Count == 0
            ? new Dictionary<int, bool>()
            : await manCon
                .ItemMasters.AsNoTracking()
                .Where(i => componentItemIds.Contains(i.Id))
                .Select(i => new
                {
                    i.Id,
                    i.IsPhantom
                })
                .ToDictionaryAsync(x => x.Id, x => x.IsPhantom, cancellationToken)
                .ConfigureAwait(false);

        // Active facility-less BOMs, keyed by ItemMaster.Id.
        var activeBomComponentIds = await manCon
            .ItemBoms.AsNoTracking()
            .Where(b => b.IsActive && b.FacilityId == null)
            .Select(b => b.ItemMasterId)
            .ToHashSetAsync(cancellationToken)
            .ConfigureAwait(false);

        foreach (var kit in kits)
        {
            // Counted before the attempt, so TotalProcessed always equals Created + Skipped +
            // Errored.
            result.TotalProcessed++;
            try
            {
                var outcome = MigrateKitHeader(
                    kit,
                    itemMasterByNumber,
                    phantomByItemId,
                    activeBomComponentIds,
                    updatedBy
                );
                if (outcome.IsError)
                {
                    result.Errored++;
                    // Errored rises once per kit, but every error adds a message, so Errors.Count
                    // can exceed Errored.
                    foreach (var e in outcome.Errors)
                        result.Errors.Add(
                            $"KitHeader {kit.Id} ({kit.KitNumber}): {e.Description}"
                        );
                }
                else if (outcome.Value)
                {
                    // A true value means a kit was created. False means it was skipped without
                    // error.
                    result.Created++;
                }
                else
                {
                    result.Skipped++;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are tallied and logged per kit, and the loop continues with the next
                // kit.
                result.Errored++;
                result.Errors.Add($"KitHeader {kit.Id} ({kit.KitNumber}): {ex.Message}");
                logger.LogError(ex, "Failed to migrate KitHeader {KitHeaderId}", kit.Id);
            }
        }

        // Everything is saved in one call after the loop. Nothing is written if no kit was
        // created, and a failed save throws instead of being counted.
        if (result.Created > 0)
            await manCon.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        result.CompletedUtc = DateTime.UtcNow;
        return result;
    }
}
