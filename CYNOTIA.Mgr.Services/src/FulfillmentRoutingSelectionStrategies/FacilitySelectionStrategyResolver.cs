/*
 * Maps a key to one of the injected IFacilitySelectionStrategy implementations, and mirrors those
 * implementations into the FulfillmentRoutingFacilitySelectionStrategies table. Resolve reads only
 * the injected collection and never touches the database. SyncFacilitySelectionStrategiesAsync
 * reads the table once, inserts or updates rows in memory, then saves once. Both methods compare
 * keys ignoring case, so the lookup and the table agree on which key belongs to which strategy.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutingSelectionStrategies;

/// <summary>
/// Finds a registered strategy by its type key, and keeps the strategy catalogue rows in step with
/// the registered implementations (one row per key; display name and description refreshed).
/// </summary>
public class FacilitySelectionStrategyResolver : IFacilitySelectionStrategyResolver
{
    private readonly ManagerContext managerContext;
    private readonly IEnumerable<IFacilitySelectionStrategy> strategies;

    public FacilitySelectionStrategyResolver(ManagerContext db, IEnumerable<IFacilitySelectionStrategy> strategies)
    {
        managerContext = db;
        this.strategies = strategies;
    }

    public ErrorOr<IFacilitySelectionStrategy> Resolve(string typeKey)
    {
        // When two registered strategies share a key up to case, the first one in the injected
        // order wins.
        var strategy = strategies.FirstOrDefault(s => string.Equals(s.TypeKey, typeKey, StringComparison.OrdinalIgnoreCase));
        if (strategy is null)
        {
            return Error.NotFound(
                "FacilitySelectionStrategy.NotFound",
                $"No facility selection strategy is registered for '{typeKey}'.");
        }

        return ErrorOrFactory.From(strategy);
    }

    public async Task<ErrorOr<Success>> SyncFacilitySelectionStrategiesAsync()
    {
        // Loads every row so the loop below can match in memory, using the same case-insensitive
        // rule that Resolve uses.
        var rows = await managerContext.FulfillmentRoutingFacilitySelectionStrategies
            .ToListAsync()
            .ConfigureAwait(false);

        // One timestamp for the whole pass, so every row created or refreshed here carries the
        // same value.
        var now = DateTime.UtcNow;
        foreach (var strategy in strategies)
        {
            var row = rows.FirstOrDefault(r => string.Equals(r.TypeKey, strategy.TypeKey, StringComparison.OrdinalIgnoreCase));
            if (row is null)
            {
                row = new FulfillmentRoutingFacilitySelectionStrategy
                {
                    TypeKey = strategy.TypeKey,
                    CreatedDateTime = now,
                };
                managerContext.FulfillmentRoutingFacilitySelectionStrategies.Add(row);
                // The new row is kept in the local list too, so a later strategy whose key differs
                // only in case updates this row instead of inserting a second one.
                rows.Add(row);
            }

            // Existing rows are rewritten on every sync. Rows whose key has no registered strategy
            // are left untouched.
            row.DisplayName = strategy.DisplayName;
            row.Description = strategy.Description;
            row.UpdatedBy = "System";
            row.UpdatedDateTime = now;
        }

        try
        {
            // Only DbUpdateException becomes a Failure result; any other exception from the save
            // reaches the caller.
            await managerContext.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (DbUpdateException)
        {
            return Error.Failure(
                "FacilitySelectionStrategy.SyncFailed",
                "An error occurred while saving the facility selection strategies.");
        }

        return Result.Success;
    }
}
