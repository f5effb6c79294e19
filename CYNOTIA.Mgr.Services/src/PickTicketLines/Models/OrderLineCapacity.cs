using System;
using System.Collections.Generic;
using System.Linq;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.PickTicketLines.Models;

/// <summary>
/// Describes how much of an order line is still available to be placed on pick tickets, overall and
/// (for exploded lines) per component item.
/// </summary>
public class OrderLineCapacity
{
    /// <summary>
    /// The order line this capacity describes.
    /// </summary>
    public required Guid OrderLineId { get; init; }

    /// <summary>
    /// The quantity ordered on the line.
    /// </summary>
    public required int LineQuantity { get; init; }

    /// <summary>
    /// Whether the line is exploded into its component items.
    /// </summary>
    public required bool IsExploded { get; init; }

    /// <summary>
    /// For an exploded line, the required quantity of each component item id. Empty for a
    /// non-exploded line.
    /// </summary>
    public required IReadOnlyDictionary<int, int> QuantityByItem { get; init; }

    /// <summary>
    /// The maximum quantity allowed against the given item (or against the whole line when
    /// <paramref name="itemMasterId"/> is <see langword="null"/>).
    /// </summary>
    /// <param name="itemMasterId">The component item, or <see langword="null"/> for a non-exploded line.</param>
    public int CapacityFor(int? itemMasterId)
    {
        if (!IsExploded)
        {
            return LineQuantity;
        }

        // A missing item id or an item not in the exploded line's components gets zero capacity
        // rather than the line quantity.
        return itemMasterId is { } itemId && QuantityByItem.TryGetValue(itemId, out int itemQuantity)
            ? itemQuantity
            : 0;
    }

    /// <summary>
    /// The quantity already committed against the given item across the supplied live pick ticket
    /// lines.
    /// </summary>
    /// <param name="itemMasterId">The component item, or <see langword="null"/> for a non-exploded line.</param>
    /// <param name="pickTicketLines">The live pick ticket lines on the order line's pick tickets.</param>
    /// <param name="excludingPickTicketLineId">A pick ticket line to omit (i.e. the line being edited).</param>
    public int CommittedFor(int? itemMasterId, IEnumerable<PickTicketLine> pickTicketLines, Guid? excludingPickTicketLineId = null)
    {
        // Lines from other order lines are ignored, so callers may pass every line on the pick
        // tickets.
        IEnumerable<PickTicketLine> lines = pickTicketLines.Where(ptl => ptl.OrderLineId == OrderLineId);

        // A non-exploded line, or a null item, sums every matching line regardless of item.
        if (IsExploded && itemMasterId is { } itemId)
        {
            lines = lines.Where(ptl => ptl.ItemMasterId == itemId);
        }

        // Leaving out the line being edited lets its new quantity be checked against what the
        // other lines already hold.
        if (excludingPickTicketLineId is { } excludedId)
        {
            lines = lines.Where(ptl => ptl.Id != excludedId);
        }

        return lines.Sum(ptl => ptl.Quantity);
    }

    /// <summary>
    /// The quantity still available against the given item.
    /// </summary>
    /// <param name="itemMasterId">The component item, or <see langword="null"/> for a non-exploded line.</param>
    /// <param name="pickTicketLines">The live pick ticket lines on the order line's pick tickets.</param>
    /// <param name="excludingPickTicketLineId">A pick ticket line to omit (i.e. the line being edited).</param>
    public int RemainingFor(int? itemMasterId, IEnumerable<PickTicketLine> pickTicketLines, Guid? excludingPickTicketLineId = null)
    {
        int remaining = CapacityFor(itemMasterId) - CommittedFor(itemMasterId, pickTicketLines, excludingPickTicketLineId);
        // Clamped at zero so an over-committed item reports nothing left instead of a negative
        // amount. Example: capacity 5, committed 7 gives 0.
        return Math.Max(0, remaining);
    }
}
