/*
 * Packs the unpacked quantities of one order's lines into boxes drawn from the BoxConfigs table.
 * It can also write the result as shipping boxes. LoadItemsAsync turns the lines into packing
 * items. ComputeAllAllocationsAsync then runs Allocate once for each BinPackingStrategy value,
 * sharing a fill cache across them. ComputeOptimalAllocationAsync keeps the allocation with the
 * lowest ComparisonScore. Allocate fills one box after another with FillBox and lets Choose pick
 * each box config. Of the public members, only PackWithOptimalAllocationAsync goes on to
 * ApplyAllocationAsync, which saves rows and writes the new box ids back onto the allocation.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591, CS0618

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Legacy 3-D packing of order lines into the box configs (BoxConfig) with EB-AFIT: every unit still
/// to pack (picked minus packed) is offered to each box config, which is filled by the EB-AFIT layer
/// search (LegacyPackingService.EbAfit.cs). Boxes are filled one after another, the box config for each
/// chosen by the strategy, until every unit is placed, no box holds any of the rest, or MaxBoxes is
/// reached. Applying an allocation writes ShippingBox and ShippingBoxItem rows.
/// </summary>
[Obsolete("Legacy packing service using EB-AFIT algorithm.")]
public partial class LegacyPackingService : ILegacyPackingService
{
    private readonly ManagerContext _db;

    public LegacyPackingService(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Uses default options. The result carries the created box ids because ApplyAllocationAsync
    /// stores them on the allocation that PackWithOptimalAllocationAsync returns.
    /// </summary>
    public async Task<ErrorOr<LegacyPackingResult>> PackOrderDetailsAsync(List<int> orderDetailIds)
    {
        var allocation = await PackWithOptimalAllocationAsync(orderDetailIds).ConfigureAwait(false);
        return allocation.IsError ? allocation.Errors : ToResult(allocation.Value);
    }

    /// <summary>
    /// Same computation as PackOrderDetailsAsync, but nothing is saved.
    /// </summary>
    public async Task<ErrorOr<LegacyPackingResult>> PreviewPackOrderDetailsAsync(List<int> orderDetailIds)
    {
        var allocation = await ComputeOptimalAllocationAsync(orderDetailIds).ConfigureAwait(false);
        return allocation.IsError ? allocation.Errors : ToResult(allocation.Value);
    }

    public async Task<ErrorOr<LegacyBinAllocation>> ComputeOptimalAllocationAsync(List<int> orderDetailIds, LegacyBinPackingOptions? options = null)
    {
        options ??= new LegacyBinPackingOptions();
        var all = await ComputeAllAllocationsAsync(orderDetailIds, options).ConfigureAwait(false);
        if (all.IsError) return all.Errors;
        // ComputeAllAllocationsAsync yields one allocation per strategy. Without
        // OptimizeAcrossStrategies, only the one for options.Strategy remains.
        var candidates = options.OptimizeAcrossStrategies ? all.Value : all.Value.Where(a => a.Strategy == options.Strategy).ToList();
        // Allocations under the minimum utilization are only taken when none reaches it.
        var preferred = candidates.Where(a => a.OverallUtilization >= options.MinVolumeUtilization).ToList();
        // Example: with MinVolumeUtilization 70 and allocations at 65 and 80 utilization, the 80
        // one is taken even if the 65 one scores lower.
        return (preferred.Count > 0 ? preferred : candidates).MinBy(a => a.ComparisonScore)!;
    }

    public async Task<ErrorOr<List<LegacyBinAllocation>>> ComputeAllAllocationsAsync(List<int> orderDetailIds, LegacyBinPackingOptions? options = null)
    {
        options ??= new LegacyBinPackingOptions();
        var items = await LoadItemsAsync(orderDetailIds).ConfigureAwait(false);
        if (items.IsError) return items.Errors;
        // Every box config is a candidate; none is filtered out.
        var boxes = await _db.BoxConfigs.AsNoTracking().ToListAsync().ConfigureAwait(false);
        if (boxes.Count == 0) return Error.NotFound("General.NotFound", "No box configs found.");

        // The strategies often offer a box config the same units: each such fill is searched once.
        var fills = new Dictionary<(int, string), List<Placement>>();
        return Enum.GetValues<BinPackingStrategy>().Select(s => Allocate(items.Value, boxes, s, options, fills)).ToList();
    }

    public async Task<ErrorOr<List<int>>> ApplyAllocationAsync(int orderHeaderId, LegacyBinAllocation allocation)
    {
        var order = await _db.OrderHeaders.Include(o => o.ShippingBoxes).Include(o => o.OrderDetails)
            .FirstOrDefaultAsync(o => o.Id == orderHeaderId).ConfigureAwait(false);
        if (order is null) return Error.NotFound("General.NotFound", "Order not found.");
        var lines = order.OrderDetails.ToDictionary(od => od.Id);
        // Every allocated line must belong to this order, or nothing is written.
        if (allocation.Bins.SelectMany(b => b.Items).Any(i => !lines.ContainsKey(i.OrderDetailId)))
            return Error.Validation("General.Validation", "The allocation holds lines of another order.");

        // New boxes continue after the order's highest box number. Example: existing boxes 1 and 2
        // give new boxes 3 and 4, labelled like A100-003.
        var boxNumber = order.ShippingBoxes.Select(sb => sb.BoxNumber).DefaultIfEmpty(0).Max();
        var created = new List<ShippingBox>();
        // Bins are numbered in their Sequence order.
        foreach (var bin in allocation.Bins.OrderBy(b => b.Sequence))
        {
            boxNumber++;
            var box = new ShippingBox
            {
                OrderHeaderId = order.Id,
                BoxNumber = boxNumber,
                Label = $"{order.OrderNumber}-{boxNumber:000}",
                BoxAttributesId = bin.BoxConfigId,
                Length = bin.Length,
                Width = bin.Width,
                Height = bin.Height,
                Weight = bin.TotalWeight,
                CreatedSource = "AutoPack",
            };
            // Each packed item stands for one unit, so summing per line gives that line's unit
            // count in the box.
            foreach (var line in bin.Items.GroupBy(i => i.OrderDetailId))
                box.ShippingBoxItems.Add(new ShippingBoxItem { OrderDetailId = line.Key, Quantity = line.Sum(i => i.Quantity), UOM = lines[line.Key].UnitOfMeasure });
            _db.ShippingBoxes.Add(box);
            created.Add(box);
        }
        await _db.SaveChangesAsync().ConfigureAwait(false);
        // The ids exist only after the save. They are written onto the allocation passed in, so
        // callers holding it see them.
        allocation.ShippingBoxIds = created.Select(b => b.Id).ToList();
        return allocation.ShippingBoxIds;
    }

    public async Task<ErrorOr<LegacyBinAllocation>> PackWithOptimalAllocationAsync(List<int> orderDetailIds, LegacyBinPackingOptions? options = null)
    {
        var allocation = await ComputeOptimalAllocationAsync(orderDetailIds, options).ConfigureAwait(false);
        if (allocation.IsError) return allocation.Errors;
        // The order comes from the first id. LoadItemsAsync has already rejected empty lists and
        // lines from more than one order.
        var orderId = await _db.OrderDetails.Where(od => od.Id == orderDetailIds[0]).Select(od => od.OrderHeaderId).FirstAsync().ConfigureAwait(false);
        var applied = await ApplyAllocationAsync(orderId, allocation.Value).ConfigureAwait(false);
        return applied.IsError ? applied.Errors : allocation;
    }

    public async Task<ErrorOr<List<int>>> RecommendBoxConfigsAsync(List<int> orderDetailIds)
    {
        var allocation = await ComputeOptimalAllocationAsync(orderDetailIds).ConfigureAwait(false);
        // Distinct box configs of the chosen allocation, in bin order.
        return allocation.IsError ? allocation.Errors : allocation.Value.Bins.Select(b => b.BoxConfigId).Distinct().ToList();
    }

    public async Task<ErrorOr<int>> EstimateBoxCountAsync(List<int> orderDetailIds)
    {
        var allocation = await ComputeOptimalAllocationAsync(orderDetailIds).ConfigureAwait(false);
        return allocation.IsError ? allocation.Errors : allocation.Value.TotalBoxCount;
    }

    /// <summary>The lines with what is left to pack of each: picked minus already in boxes. All lines
    /// must belong to one order.</summary>
    private async Task<ErrorOr<List<LegacyPackingItem>>> LoadItemsAsync(List<int> orderDetailIds)
    {
        // Picked and Packed are summed per line in the query.
        var lines = await _db.OrderDetails.AsNoTracking()
            .Where(od => orderDetailIds.Contains(od.Id))
            .Select(od => new
            {
                od.Id, od.OrderHeaderId, od.ItemMasterId, od.ItemMaster.ItemNumber, od.ItemMaster.Length, od.ItemMaster.Width, od.ItemMaster.Height, od.ItemMaster.ItemWeight,
                Picked = od.OrderDetailPicks.Sum(p => p.Quantity),
                Packed = od.ShippingBoxItems.Sum(i => i.Quantity),
            })
            .ToListAsync().ConfigureAwait(false);
        if (lines.Count != orderDetailIds.Distinct().Count()) return Error.NotFound("General.NotFound", "Order line not found.");
        if (lines.Select(l => l.OrderHeaderId).Distinct().Count() > 1) return Error.Validation("General.Validation", "Order lines of more than one order.");
        // Lines whose packed count has reached their picked count are dropped. Example: 5 picked
        // and 2 packed leaves 3 units.
        var items = lines.Where(l => l.Picked > l.Packed).Select(l => new LegacyPackingItem
        {
            OrderDetailId = l.Id, ItemMasterId = l.ItemMasterId, ItemNumber = l.ItemNumber, Quantity = l.Picked - l.Packed,
            Length = l.Length, Width = l.Width, Height = l.Height, Weight = l.ItemWeight,
        }).ToList();
        if (items.Count == 0) return Error.Validation("General.Validation", "Nothing left to pack.");
        return items;
    }

    private static LegacyBinAllocation Allocate(List<LegacyPackingItem> items, List<BoxConfig> boxes, BinPackingStrategy strategy, LegacyBinPackingOptions options,
        Dictionary<(int, string), List<Placement>> cache)
    {
        var allocation = new LegacyBinAllocation { Strategy = strategy };
        // Units one by one, largest volume first; without mixing, each line is packed on its own.
        List<List<LegacyPackingItem>> groups = options.AllowMixedItems ? [items] : items.Select(i => new List<LegacyPackingItem> { i }).ToList();
        foreach (var group in groups)
        {
            // Expands each line into one entry per unit, all the same item object. Example:
            // quantity 3 gives three entries.
            var units = group.SelectMany(i => Enumerable.Repeat(i, i.Quantity)).OrderByDescending(i => i.Length * i.Width * i.Height).ThenBy(i => i.ItemNumber).ToList();
            // MaxBoxes counts bins across all groups, because every group adds to the same
            // allocation.
            while (units.Count > 0 && allocation.Bins.Count < options.MaxBoxes)
            {
                var key = string.Join(",", units.Select(u => u.OrderDetailId));
                // Box configs that hold none of the units are dropped. If none holds any, the rest
                // of the group stays unallocated.
                var fills = boxes.Select(b => (Box: b, Fill: cache.TryGetValue((b.Id, key), out var fill) ? fill : cache[(b.Id, key)] = FillBox(b, units, options.MaxWeightPerBox)))
                    .Where(f => f.Fill.Count > 0).ToList();
                if (fills.Count == 0) break;
                var usedTypes = allocation.Bins.Select(b => b.BoxConfigId).ToHashSet();
                // Without PreferFewerBoxTypes, Choose gets an empty set, so its used-type
                // tie-break has no effect.
                var chosen = Choose(fills, units.Count, strategy, options.PreferFewerBoxTypes ? usedTypes : []);
                // Bin numbers run on from 1 across all groups.
                allocation.Bins.Add(ToBin(chosen.Box, chosen.Fill, allocation.Bins.Count + 1));
                // Each placement removes one matching entry from the units left.
                foreach (var placed in chosen.Fill) units.Remove(placed.Item);
            }
            // Units left over are merged back into one item per line, carrying their count as the
            // quantity.
            allocation.UnallocatedItems.AddRange(units.GroupBy(u => u).Select(g => Copy(g.Key, g.Count())));
        }
        allocation.IsComplete = allocation.UnallocatedItems.Count == 0;
        allocation.CostScore = allocation.TotalBoxVolume;
        // Lower is better: every unit left out outweighs any box count, every box outweighs any waste.
        allocation.ComparisonScore = allocation.UnallocatedItems.Sum(i => i.Quantity) * 1_000_000m + allocation.TotalBoxCount * 1_000m
            + (100m - allocation.OverallUtilization) + (options.PreferFewerBoxTypes ? allocation.DistinctBoxTypes * 10m : 0m);
        return allocation;
    }

    /// <summary>The box config for the next bin. PreferSmallBoxes and PreferLargeBoxes take the smallest
    /// or largest box that holds anything; the other strategies take the smallest box holding every unit
    /// left when there is one, else the box that holds the most units (MinimizeBoxCount) or fills best.
    /// Ties go to a box type already used when fewer types are preferred.</summary>
    private static (BoxConfig Box, List<Placement> Fill) Choose(List<(BoxConfig Box, List<Placement> Fill)> fills, int unitsLeft, BinPackingStrategy strategy, HashSet<int> usedTypes)
    {
        static decimal Volume(BoxConfig b) => b.Length * b.Width * b.Height;
        static decimal Packed(List<Placement> f) => f.Sum(p => p.L * p.W * p.H);
        // Fills that place every unit still left.
        var all = fills.Where(f => f.Fill.Count == unitsLeft).ToList();
        if (all.Count > 0 && strategy is not (BinPackingStrategy.PreferSmallBoxes or BinPackingStrategy.PreferLargeBoxes))
            return all.OrderBy(f => Volume(f.Box)).ThenBy(f => usedTypes.Contains(f.Box.Id) ? 0 : 1).First();
        var ordered = strategy switch
        {
            BinPackingStrategy.MinimizeWastedVolume or BinPackingStrategy.MaximizeUtilization or BinPackingStrategy.MinimizeCost
                => fills.OrderByDescending(f => Volume(f.Box) > 0 ? Packed(f.Fill) / Volume(f.Box) : 0m),
            BinPackingStrategy.PreferSmallBoxes => fills.OrderBy(f => Volume(f.Box)),
            BinPackingStrategy.PreferLargeBoxes => fills.OrderByDescending(f => Volume(f.Box)),
            _ => fills.OrderByDescending(f => f.Fill.Count).ThenBy(f => Volume(f.Box)),
        };
        // OrderBy is stable, so ties not settled by the used-type check keep the box configs' load
        // order.
        return ordered.ThenBy(f => usedTypes.Contains(f.Box.Id) ? 0 : 1).First();
    }

    /// <summary>
    /// Position (X, Y, Z) and size (L, W, H) of one placed unit.
    /// </summary>
    private sealed record Placement(LegacyPackingItem Item, decimal X, decimal Y, decimal Z, decimal L, decimal W, decimal H);

    /// <summary>The distinct rotations of a cuboid, each with the map taking a placement made in the
    /// rotated frame back to the original axes.</summary>
    private static IEnumerable<(decimal L, decimal W, decimal H, Func<Placement, Placement> Map)> Orientations(decimal a, decimal b, decimal c)
    {
        // Each entry names which original axis (0 = length, 1 = width, 2 = height) lies along the
        // rotated length, width and height.
        int[][] perms = [[0, 1, 2], [0, 2, 1], [1, 0, 2], [1, 2, 0], [2, 0, 1], [2, 1, 0]];
        // For box 10×20×30, perm [1, 2, 0] gives rotated sizes 20, 30, 10.
        decimal[] d = [a, b, c];
        var seen = new HashSet<(decimal, decimal, decimal)>();
        foreach (var p in perms)
        {
            // Equal dimension triples are yielded once: a cube gives one rotation, and a box with
            // two equal sides gives three.
            if (!seen.Add((d[p[0]], d[p[1]], d[p[2]]))) continue;
            // The map puts each rotated coordinate back on its original axis. In the example, a
            // rotated X of 5 and L of 20 come back as Y 5 and W 20.
            yield return (d[p[0]], d[p[1]], d[p[2]], pl =>
            {
                decimal[] pos = new decimal[3], size = new decimal[3];
                (pos[p[0]], pos[p[1]], pos[p[2]]) = (pl.X, pl.Y, pl.Z);
                (size[p[0]], size[p[1]], size[p[2]]) = (pl.L, pl.W, pl.H);
                return pl with { X = pos[0], Y = pos[1], Z = pos[2], L = size[0], W = size[1], H = size[2] };
            });
        }
    }

    /// <summary>
    /// Each placement becomes a packed item of quantity 1. BinNumber and Sequence are the same
    /// value, and ItemsWeight excludes BoxWeight.
    /// </summary>
    private static LegacyAllocatedBin ToBin(BoxConfig box, List<Placement> fill, int number) => new()
    {
        BinNumber = number,
        Sequence = number,
        BoxConfigId = box.Id,
        BoxCode = box.BoxCode,
        BoxName = box.Name,
        Length = box.Length,
        Width = box.Width,
        Height = box.Height,
        BoxWeight = box.BoxWeight,
        PackedVolume = fill.Sum(p => p.L * p.W * p.H),
        ItemsWeight = fill.Sum(p => p.Item.Weight),
        Items = fill.Select(p => new LegacyPackedItem
        {
            OrderDetailId = p.Item.OrderDetailId, ItemMasterId = p.Item.ItemMasterId, ItemNumber = p.Item.ItemNumber, Quantity = 1,
            PositionX = p.X, PositionY = p.Y, PositionZ = p.Z, PackedLength = p.L, PackedWidth = p.W, PackedHeight = p.H, Weight = p.Item.Weight,
        }).ToList(),
    };

    /// <summary>
    /// Builds a new item with the given quantity, so the loaded items keep their own quantities.
    /// </summary>
    private static LegacyPackingItem Copy(LegacyPackingItem i, int quantity) => new()
    {
        OrderDetailId = i.OrderDetailId, ItemMasterId = i.ItemMasterId, ItemNumber = i.ItemNumber, Quantity = quantity,
        Length = i.Length, Width = i.Width, Height = i.Height, Weight = i.Weight,
    };

    /// <summary>
    /// CreatedShippingBoxIds carries whatever ShippingBoxIds the allocation holds, which
    /// ApplyAllocationAsync sets after saving.
    /// </summary>
    private static LegacyPackingResult ToResult(LegacyBinAllocation allocation) => new()
    {
        IsComplete = allocation.IsComplete,
        UnpackedItems = allocation.UnallocatedItems,
        CreatedShippingBoxIds = allocation.ShippingBoxIds,
        PackedBoxes = allocation.Bins.Select(b => new LegacyPackingBoxResult
        {
            BoxConfigId = b.BoxConfigId, BoxCode = b.BoxCode, BoxName = b.BoxName, Length = b.Length, Width = b.Width, Height = b.Height,
            BoxWeight = b.BoxWeight, PackedVolume = b.PackedVolume, ItemsWeight = b.ItemsWeight, PackedItems = b.Items,
        }).ToList(),
    };
}
