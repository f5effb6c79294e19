using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS0618

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

// EB-AFIT, the layer-building heuristic of Baltacioglu (Air Force Institute of Technology, 2001),
// filling one box. Inside a try the box is seen as a floor of width px (x) and depth pz (z) on which
// layers are stacked up its height py (y).
public partial class LegacyPackingService
{
    /// <summary>Fills one box of the config with as much of the units as it holds: for each
    /// orientation of the box and each candidate first-layer thickness, layers are built up the box,
    /// and the try packing the most volume is kept. Placements are given in the box config's own
    /// length, width and height axes. A weight limit of 0 means none.</summary>
    private static List<Placement> FillBox(BoxConfig box, List<LegacyPackingItem> units, decimal maxWeight)
    {
        List<Placement> best = [];
        var bestVolume = 0m;
        foreach (var (l, w, h, map) in Orientations(box.Length, box.Width, box.Height))
            foreach (var thickness in Layers(units, l, w, h))
            {
                var fill = new EbAfit(l, h, w, units, maxWeight).Pack(thickness);
                var volume = fill.Sum(p => p.L * p.W * p.H);
                if (volume > bestVolume || (volume == bestVolume && fill.Count > best.Count)) (best, bestVolume) = (fill.Select(map).ToList(), volume);
                if (best.Count == units.Count || bestVolume == box.Length * box.Width * box.Height) return best;
            }
        return best;
    }

    /// <summary>The layer thicknesses the units offer, best first: each dimension of a unit whose other
    /// two fit the floor, ranked by how close the units' dimensions come to it (the sum over the units
    /// of the smallest difference between the thickness and one of their dimensions).</summary>
    private static IEnumerable<decimal> Layers(List<LegacyPackingItem> units, decimal px, decimal pz, decimal maxY) =>
        units.Distinct().SelectMany(u => Orientations(u.Length, u.Width, u.Height))
            .Where(o => o.W > 0 && o.W <= maxY && o.L <= px && o.H <= pz).Select(o => o.W).Distinct()
            .Select(t => (Thickness: t, Eval: units.Sum(u => Math.Min(Math.Abs(t - u.Length), Math.Min(Math.Abs(t - u.Width), Math.Abs(t - u.Height))))))
            .OrderBy(c => c.Eval).Select(c => c.Thickness);

    /// <summary>One try: layers of the given first thickness, each next one the best the units left
    /// offer for the height left, until none fits or every unit is placed.</summary>
    private sealed class EbAfit(decimal px, decimal py, decimal pz, List<LegacyPackingItem> units, decimal maxWeight)
    {
        private readonly List<LegacyPackingItem> _left = [.. units];
        private readonly List<Placement> _placed = [];
        private decimal _weight, _thickness, _layerInLayer, _preLayer, _lilZ;

        public List<Placement> Pack(decimal thickness)
        {
            var packedY = 0m;
            _thickness = thickness;
            while (_thickness > 0 && _left.Count > 0)
            {
                _layerInLayer = 0;
                PackLayer(packedY, py - packedY, pz);
                if (_layerInLayer > 0)
                {
                    // A box taller than the layer raised it: the space above what was packed before
                    // (depth up to _lilZ, above the first thickness) is packed as a layer of its own.
                    var raised = _thickness;
                    _thickness = _layerInLayer;
                    PackLayer(packedY + _preLayer, _layerInLayer, _lilZ);
                    _thickness = raised;
                }
                packedY += _thickness;
                _thickness = Layers(_left, px, pz, py - packedY).FirstOrDefault();
            }
            return _placed;
        }

        /// <summary>Builds one layer at height y across the floor up to the given depth. The front of the
        /// layer is kept as corners, each ending a stretch of x (from the previous corner's X) packed to
        /// depth Z. The gap in front of the shallowest stretch is filled with the unit fitting it best,
        /// placed against the shallower neighbour so as to even up with it; a gap nothing fits is evened
        /// up with that neighbour, and the layer is done when a gap across the whole floor takes nothing.</summary>
        private void PackLayer(decimal y, decimal remainY, decimal depth)
        {
            var front = new List<(decimal X, decimal Z)> { (px, 0) };
            while (_left.Count > 0)
            {
                var i = front.IndexOf(front.MinBy(c => c.Z));
                var (x0, x1, z) = (i == 0 ? 0 : front[i - 1].X, front[i].X, front[i].Z);
                decimal? left = i > 0 ? front[i - 1].Z : null, right = i < front.Count - 1 ? front[i + 1].Z : null;
                var aim = (left, right) switch { (null, null) => depth, ({ } a, { } b) => Math.Min(a, b), _ => (left ?? right)!.Value };
                var fit = FindBox(x1 - x0, remainY, aim - z, depth - z, _layerInLayer > 0 || (left is null && right is null));
                if (fit is not { } f)
                {
                    if (left is null && right is null) return;
                    front[i] = (x1, aim);
                }
                else
                {
                    if (f.Y > _thickness)
                    {
                        if (_layerInLayer == 0) (_preLayer, _lilZ) = (_thickness, z);
                        _layerInLayer += f.Y - _thickness;
                        _thickness = f.Y;
                    }
                    var x = right is { } r && (left is null || r < left) ? x1 - f.X : x0;
                    _placed.Add(new Placement(f.Unit, x, z, y, f.X, f.Z, f.Y));
                    _left.Remove(f.Unit);
                    _weight += f.Unit.Weight;
                    front.RemoveAt(i);
                    front.InsertRange(i, [(x, z), (x + f.X, z + f.Z), (x1, z)]);
                }
                // Stretches of no width go, neighbours of one depth become one.
                var joined = new List<(decimal X, decimal Z)>();
                foreach (var c in front)
                    if (c.X == (joined.Count > 0 ? joined[^1].X : 0)) continue;
                    else if (joined.Count > 0 && joined[^1].Z == c.Z) joined[^1] = c;
                    else joined.Add(c);
                front = joined;
            }
        }

        /// <summary>The unit and rotation (x, y, z sizes) best fitting a gap of width hmx, height up to hmy
        /// and depth up to hmz that would be evened up at depth hz: the least height short of the layer,
        /// then the least width short of the gap, then the depth nearest hz. A unit taller than the layer
        /// is only taken when no other fits and taller is allowed, least over the layer first.</summary>
        private (LegacyPackingItem Unit, decimal X, decimal Y, decimal Z)? FindBox(decimal hmx, decimal hmy, decimal hz, decimal hmz, bool taller)
        {
            (LegacyPackingItem, decimal, decimal, decimal)? fit = null, over = null;
            (decimal, decimal, decimal) fitKey = default, overKey = default;
            foreach (var unit in _left.Distinct())
            {
                if (maxWeight > 0 && _weight + unit.Weight > maxWeight) continue;
                foreach (var (x, y, z, _) in Orientations(unit.Length, unit.Width, unit.Height))
                {
                    if (x > hmx || y > hmy || z > hmz) continue;
                    var key = (Math.Abs(_thickness - y), hmx - x, Math.Abs(hz - z));
                    if (y <= _thickness) { if (fit is null || key.CompareTo(fitKey) < 0) (fit, fitKey) = ((unit, x, y, z), key); }
                    else if (over is null || key.CompareTo(overKey) < 0) (over, overKey) = ((unit, x, y, z), key);
                }
            }
            return fit ?? (taller ? over : null);
        }
    }
}
