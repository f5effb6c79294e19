/*
 * Expands one kit order line into pick ticket lines, one per component of the BOM that
 * IResolveBomService returns, and saves them all in a single SaveChangesAsync call. Each new line
 * copies the order line's number, status, notes and colours, and links back to both the order line
 * and the pick ticket.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ItemBoms;

namespace CYNOTIA.Mgr.Services.Kits;

/// <summary>
/// Default implementation of IKitExpansionService. A kit's components come from the BOM version
/// pinned on the order line, else the one active now; phantom components are resolved through.
/// </summary>
public class KitExpansionService : IKitExpansionService
{
    private readonly ManagerContext _db;
    private readonly IResolveBomService _resolveBomService;

    public KitExpansionService(ManagerContext db, IResolveBomService resolveBomService)
    {
        _db = db;
        _resolveBomService = resolveBomService;
    }

    /// <summary>
    /// Writes one pick ticket line per component, for the line's quantity times the component's
    /// quantity per kit, rounded up.
    /// </summary>
    public async Task<ErrorOr<IReadOnlyList<PickTicketLine>>> ExpandKitLineAsync(
        ItemOrderLine itemLine,
        PickTicket pickTicket,
        CancellationToken cancellationToken = default)
    {
        // A null ItemMasterId and a fulfilment type other than Kit or KitConfigurable both give
        // the same validation error, before any BOM lookup.
        if (itemLine.ItemMasterId is not { } itemMasterId
            || itemLine.FulfillmentTypeSnapshot is not (FulfillmentType.Kit or FulfillmentType.KitConfigurable))
            return Error.Validation("Kits.NotAKit", $"Order line {itemLine.Id} is not a kit line.");

        var asOf = DateTime.UtcNow;
        // The version pinned on the line is used when present; otherwise the item is resolved as
        // of asOf.
        var bom = itemLine.SourceItemBomVersionId is { } pinned
            ? await _resolveBomService.ResolveFromVersionAsync(pinned, null, asOf, cancellationToken).ConfigureAwait(false)
            : await _resolveBomService.ResolveAsync(itemMasterId, null, asOf, cancellationToken).ConfigureAwait(false);
        if (bom.IsError)
            return bom.Errors;
        // An empty BOM is an error, so nothing is saved for a kit that has no components.
        if (bom.Value.Components.Count == 0)
            return Error.Failure("Kits.NoComponents", $"Kit item {itemMasterId} has no components.");

        var now = DateTime.UtcNow;
        // All component lines share the order line's LineNumber. OriginatingItemBomVersionId is
        // taken from the resolved BOM, not from the order line.
        var lines = bom.Value.Components.Select(c => new PickTicketLine
        {
            Id = Guid.CreateVersion7(),
            LineNumber = itemLine.LineNumber,
            Quantity = BomComponentQuantity.ForLineQuantity(c.EffectiveQuantity, itemLine.Quantity),
            PickStatus = itemLine.PickStatus,
            Notes = itemLine.Notes,
            BgColor = itemLine.BgColor,
            FgColor = itemLine.FgColor,
            OrderLineId = itemLine.Id,
            PickTicketId = pickTicket.Id,
            ItemMasterId = c.ItemMasterId,
            OriginatingItemBomVersionId = bom.Value.SourceItemBomVersionId,
            CreatedDateTime = now,
            UpdatedDateTime = now
        }).ToList();

        _db.PickTicketLines.AddRange(lines);
        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return lines;
    }
}
