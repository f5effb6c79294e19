using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.OrderLines.Validation;

namespace CYNOTIA.Mgr.Services.OrderLines;

/// <summary>
/// Default implementation of IItemOrderLineFactory. The line takes its fulfillment type snapshot
/// from the parent item; bundle and kit lines are pinned to a BOM version (the one in the options,
/// else the item's active version). The built line is checked by IOrderLineInvariantValidator
/// before it is returned; it is not added to the context.
/// </summary>
public class ItemOrderLineFactory : IItemOrderLineFactory
{
    private readonly ManagerContext _db;
    private readonly IOrderLineInvariantValidator _validator;

    public ItemOrderLineFactory(ManagerContext db, IOrderLineInvariantValidator validator)
    {
        _db = db;
        _validator = validator;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<ItemOrderLine>> BuildAsync(
        ItemMaster parent,
        Guid orderId,
        int lineNumber,
        int quantity,
        BuildItemOrderLineOptions options,
        CancellationToken cancellationToken = default)
    {
        if (parent is null)
        {
            return OrderLineInvariantErrors.ItemMasterRequired;
        }

        if (quantity < 1)
        {
            return Error.Validation("General.Validation", "Order line quantity must be greater than zero.");
        }

        if (lineNumber < 1)
        {
            return Error.Validation("General.Validation", "Order line number must be greater than zero.");
        }

        options ??= new BuildItemOrderLineOptions();

        Guid? sourceVersionId = null;
        if (parent.FulfillmentType is FulfillmentType.Bundle or FulfillmentType.Kit or FulfillmentType.KitConfigurable)
        {
            sourceVersionId = options.SourceItemBomVersionId
                ?? await GetActiveVersionIdAsync(parent.Id, cancellationToken).ConfigureAwait(false);
        }

        var now = DateTime.UtcNow;
        var line = new ItemOrderLine
        {
            OrderId = orderId,
            LineNumber = lineNumber,
            Quantity = quantity,
            ItemMasterId = parent.Id,
            FulfillmentTypeSnapshot = parent.FulfillmentType,
            SourceItemBomVersionId = sourceVersionId,
            KitConfigurationId = options.KitConfigurationId,
            PickStatus = PickStatus.NotPicked,
            LotId = options.LotId,
            Notes = options.Notes,
            ExternalId = options.ExternalId,
            BgColor = options.BgColor,
            FgColor = options.FgColor,
            UpdatedBy = options.CreatedBy ?? string.Empty,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };

        // A bundle or kit without an active version, or options that don't fit the item's type,
        // come back as the invariant errors here rather than failing later.
        var validation = await _validator.ValidateAsync(line, cancellationToken).ConfigureAwait(false);
        if (validation.IsError)
        {
            return validation.Errors;
        }

        return line;
    }

    /// <summary>
    /// The active version of the item's active BOM that is in effect now; the highest version
    /// number wins when several are.
    /// </summary>
    private async Task<Guid?> GetActiveVersionIdAsync(int itemMasterId, CancellationToken cancellationToken)
    {
        var now = DateTime.UtcNow;
        return await _db.ItemBomVersions
            .AsNoTracking()
            .Where(v => v.ItemBom.ItemMasterId == itemMasterId
                        && v.ItemBom.IsActive
                        && v.Status == ItemBomVersionStatus.Active
                        && v.EffectiveFromUtc <= now
                        && (v.EffectiveThroughUtc == null || v.EffectiveThroughUtc > now))
            .OrderByDescending(v => v.VersionNumber)
            .Select(v => (Guid?)v.Id)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);
    }
}
