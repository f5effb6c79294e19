/*
 * Checks that the assembly consumption recorded against a production run line covers what its
 * source BOM version requires for a target produced quantity. The BOM is resolved as of now with
 * no facility, consumption is summed per item master in the database, and each resolved
 * component's required quantity is compared with that total.
 */
using ErrorOr;

using Microsoft.EntityFrameworkCore;

using Mediator;

using CYNOTIA.Cmn.Services;

using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ItemBoms.Models;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Core;

public partial class ProductionRunService : ProductionRunServiceBase, IProductionRunService
{
    private async Task<ErrorOr<Success>> ValidateCanReachCreatableLineTargetAsync(
        ProductionRunLine runLine,
        int targetProduced,
        CancellationToken cancellationToken)
    {
        // Without a source BOM version there is nothing to compare against, so the line passes.
        if (runLine.SourceItemBomVersionId == null)
        {
            return Result.Success;
        }

        var resolved = await _resolveBomService
            .ResolveFromVersionAsync(
                runLine.SourceItemBomVersionId.Value,
                facilityId: null,
                asOfUtc: DateTime.UtcNow,
                cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // Resolution errors are returned unchanged.
        if (resolved.IsError)
        {
            return resolved.Errors;
        }

        // Grouping makes one total per item master, so the dictionary keys cannot collide.
        var linkedConsumptionByItemMaster = await _db.AssemblyConsumptions
            .Where(c => c.ProductionRunLineId == runLine.Id)
            .GroupBy(c => c.ItemMasterId)
            .Select(g => new { ItemMasterId = g.Key, Consumed = g.Sum(x => x.Quantity) })
            .ToDictionaryAsync(x => x.ItemMasterId, x => x.Consumed, cancellationToken)
            .ConfigureAwait(false);

        foreach (var component in resolved.Value.Components)
        {
            var required = RequiredQuantity(component.EffectiveQuantity, targetProduced);
            // An item with no recorded consumption gets the default, zero.
            var consumed = linkedConsumptionByItemMaster.GetValueOrDefault(component.ItemMasterId);
            // The first short component ends the check, e.g. required 10 and consumed 7 returns an
            // error carrying 10 and 7.
            if (consumed < required)
            {
                return ProductionRunErrors.InsufficientConsumption(
                    component.ItemMasterId,
                    required,
                    consumed);
            }
        }

        return Result.Success;
    }
}
