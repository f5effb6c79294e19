/*
 * Supports the order management transition with two data steps on the shared dbContext. One
 * deletes shipping package templates whose name or package code matches a box config's trimmed
 * name or box code. The other finds order lines that carry more than one distinct item among
 * non-bundled details, and maps each such item to its total quantity.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService
{
    /// <summary>
    /// Removes Shipping Package Templates whose name or package code matches the name or box code
    /// of a configured box.
    /// </summary>
    private async Task DeleteShippingPackageTemplatesForBoxConfigsAsync(CancellationToken cancellationToken)
    {
        var boxConfigs = await dbContext.BoxConfigs
            .AsNoTracking()
            .Select(b => new { b.Name, b.BoxCode })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        if (boxConfigs.Count == 0)
            return;

        var identifiers = boxConfigs
            .SelectMany(b => new[] { b.Name, b.BoxCode })
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Select(s => s!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Only the box config values are trimmed and deduplicated; template names and codes are
        // compared exactly as stored.
        if (identifiers.Count == 0)
            return;

        // ExecuteDeleteAsync sends one set-based delete to the database without loading or
        // tracking the templates.
        await dbContext.ShippingPackageTemplates
            .Where(t => identifiers.Contains(t.Name) || identifiers.Contains(t.PackageCode))
            .ExecuteDeleteAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    private async Task<List<Dictionary<int, int>>> GetJointMatrixRepeatedSKUs(
        IQueryable<OrderHeader>? headerScope,
        CancellationToken cancellationToken)
    {
        // A null scope means details from every order header are read.
        var details = headerScope != null
            ? dbContext.OrderDetails.Where(od => headerScope.Any(oh => oh.Id == od.OrderHeaderId))
            : dbContext.OrderDetails.AsQueryable();

        var rows = await (from od in details.AsNoTracking()
                          where od.BundleNumber == null || od.BundleNumber == ""
                          group od by new { od.OrderHeaderId, od.LineNumber, od.ItemMasterId }
                          into g
                          select new
                          {
                              g.Key.OrderHeaderId,
                              g.Key.LineNumber,
                              g.Key.ItemMasterId,
                              Quantity = g.Sum(od => od.Quantity)
                          })
              .ToListAsync(cancellationToken)
              .ConfigureAwait(false);

        return rows
            .GroupBy(x => (x.OrderHeaderId, x.LineNumber))
            .Where(g => g.Select(x => x.ItemMasterId).Distinct().Count() > 1)
            .Select(g => g.ToDictionary(x => x.ItemMasterId, x => x.Quantity))
            .ToList();
    }
}
