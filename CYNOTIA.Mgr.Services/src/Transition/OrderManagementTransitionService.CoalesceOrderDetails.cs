/*
 * Collapses an order header's detail rows into one canonical detail per logical line.
 * CoalesceOrderDetails groups rows by line number. Rows carrying a bundle number become one bundle
 * line through BuildBundleCanonical. Untagged rows that span several items are matched to a bundle
 * by composition through the BundleCache. Repeated rows of one item are merged by summing their
 * quantities. CoalesceForStatus merges only rows that share both line number and item. Every merge
 * goes through BuildCanonicalDetail with its source rows ordered by Id, and in
 * CoalesceOrderDetails the first failure aborts the whole header.
 */
using System.Data;
using System.Runtime.CompilerServices;
using ErrorOr;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Cmn.Dom.Entities;
using System.Text.Json;

namespace CYNOTIA.Mgr.Services.Transition
{
    public partial class OrderManagementTransitionService : IOrderManagementTransitionService
    {
        // ── Bundle dedup ──────────────────────────────────────────────────────────

        private static ErrorOr<IReadOnlyList<OrderDetail>> CoalesceOrderDetails(OrderHeader header, BundleCache bundleCache)
        {
            var coalescedDetails = new List<OrderDetail>();
            var groupedByLineNumber = header.OrderDetails.GroupBy(od => od.LineNumber);
            foreach (var lineGroup in groupedByLineNumber)
            {
                // Rows with a bundle number are grouped per bundle within the line. Each group
                // yields one bundle detail, and any failure returns its errors for the whole
                // header.
                var bundleLineGroups = lineGroup.Where(od => !string.IsNullOrWhiteSpace(od.BundleNumber)).GroupBy(od => od.BundleNumber!);
                foreach (var bundleGroup in bundleLineGroups)
                {
                    var bundleResult = BuildBundleCanonical(header, bundleGroup.Key, bundleGroup.ToList(), bundleCache);
                    if (bundleResult.IsError) return bundleResult.Errors;
                    coalescedDetails.Add(bundleResult.Value);
                }

                var individuals = lineGroup.Where(od => string.IsNullOrWhiteSpace(od.BundleNumber)).ToList();
                // Untagged rows holding more than one distinct item on one line are treated as an
                // unlabelled bundle. Their quantities, summed per item (for example item 7 with 2
                // and item 9 with 2), go to ResolveComposition, and a null result fails the
                // header.
                if (individuals.Select(od => od.ItemMasterId).Distinct().Count() > 1)
                {
                    var componentQtyBySku = individuals.GroupBy(od => od.ItemMasterId).ToDictionary(g => g.Key, g => g.Sum(od => od.Quantity));
                    var bundleMatch = bundleCache.ResolveComposition(componentQtyBySku);
                    if (bundleMatch is null)
                    {
                        return Error.Failure("General.Failure", $"Line {lineGroup.Key} shares a line number across multiple SKUs but no matching bundle could be resolved.");
                    }

                    coalescedDetails.Add(BuildCanonicalDetail(header, individuals.OrderBy(od => od.Id).ToList(), bundleMatch.BundleItemMasterId, bundleItemMaster: null, bundleQuantity: bundleMatch.BundleQuantity));
                    // Skipping the per-item loop keeps these rows from being emitted a second
                    // time.
                    continue;
                }

                foreach (var skuGroup in individuals.GroupBy(od => od.ItemMasterId))
                {
                    var line = skuGroup.OrderBy(od => od.Id).ToList();
                    // A single row passes through unchanged rather than being rebuilt.
                    if (line.Count == 1)
                    {
                        coalescedDetails.Add(line[0]);
                        continue;
                    }

                    coalescedDetails.Add(BuildCanonicalDetail(header, line, line[0].ItemMasterId, line[0].ItemMaster, line.Sum(od => od.Quantity)));
                }
            }
            return coalescedDetails;
        }

        private static IReadOnlyList<OrderDetail> CoalesceForStatus(OrderHeader header)
        {
            var coalesced = new List<OrderDetail>();
            // Grouping by line number and item together means this method never resolves bundles
            // and cannot fail. A merged group keeps the first non-null bundle number among its
            // rows.
            foreach (var group in header.OrderDetails.GroupBy(od => (od.LineNumber, od.ItemMasterId)))
            {
                var lines = group.OrderBy(od => od.Id).ToList();
                if (lines.Count == 1)
                {
                    coalesced.Add(lines[0]);
                    continue;
                }

                coalesced.Add(BuildCanonicalDetail(header, lines, lines[0].ItemMasterId, lines[0].ItemMaster, lines.Sum(od => od.Quantity), lines.Select(od => od.BundleNumber).FirstOrDefault(b => b != null)));
            }
            return coalesced;
        }

        private static ErrorOr<OrderDetail> BuildBundleCanonical(OrderHeader header, string bundleNumber, IReadOnlyList<OrderDetail> components, BundleCache bundleCache)
        {
            var bundle = bundleCache.Resolve(bundleNumber);
            if (bundle is null)
            {
                return Error.Failure("General.Failure", $"Bundle '{bundleNumber}' has no migrated bundle ItemMaster; cannot build a bundle line.");
            }

            var orderedComponents = components.OrderBy(od => od.Id).ToList();
            var qtyByItem = orderedComponents.GroupBy(od => od.ItemMasterId).ToDictionary(g => g.Key, g => g.Sum(od => od.Quantity));

            // The first component with a positive per-kit quantity in the bundle's map decides the
            // bundle quantity, and the remaining components are not checked against that map.
            int? kitComponentItemId = null;
            foreach (var componentItemId in qtyByItem.Keys)
            {
                if (bundle.PerKitQtyByComponentItemMasterId.TryGetValue(componentItemId, out var perKit) && perKit > 0m)
                {
                    kitComponentItemId = componentItemId;
                    break;
                }
            }
            if (kitComponentItemId == null)
            {
                return Error.Failure("General.Failure", $"Bundle '{bundleNumber}' components do not match its BOM; cannot derive bundle quantity.");
            }

            var perKitQty = bundle.PerKitQtyByComponentItemMasterId[kitComponentItemId.Value];
            // The component's summed quantity is divided by its per-kit quantity and then rounded.
            // For example, 6 units at 2 per kit gives 3, while 5 at 2 gives 2.5, which
            // decimal.Round's default to-even rounding turns into 2.
            var bundleQty = (int)decimal.Round(qtyByItem[kitComponentItemId.Value] / perKitQty);

            // Only the bundle's ItemMaster id is set, and the navigation entity is passed as null.
            return BuildCanonicalDetail(header, orderedComponents, bundle.BundleItemMasterId, bundleItemMaster: null, bundleQuantity: bundleQty, bundleNumber: bundleNumber);
        }
    }
}
