using ErrorOr;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.OrderLines.Validation;

namespace CYNOTIA.Mgr.Services.OrderLines;

/// <summary>
/// Default implementation of IItemOrderLineFactory. The line takes its fulfillment type snapshot
/// from the parent item; bundle and kit lines are pinned to a BOM version (the one in the options,
/// else the item's active version for the options' facility, from IItemBomService). The built line is checked by IOrderLineInvariantValidator
/// before it is returned; it is not added to the context.
/// </summary>
public class ItemOrderLineFactory : IItemOrderLineFactory
{
    private readonly IItemBomService _itemBomService;
    private readonly IOrderLineInvariantValidator _validator;

    public ItemOrderLineFactory(IItemBomService itemBomService, IOrderLineInvariantValidator validator)
    {
        _itemBomService = itemBomService;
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
            sourceVersionId = options.SourceItemBomVersionId;
            if (sourceVersionId is null)
            {
                // Without an active version the line keeps no version and fails the invariant
                // check below with the bundle or kit "requires source version" error.
                var active = await _itemBomService.GetActiveAsync(parent.Id, options.FacilityId, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
                sourceVersionId = active.IsError ? null : active.Value.Id;
            }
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
}
