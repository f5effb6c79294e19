/*
 * Checks that order lines satisfy the field rules of their kind and reports the first broken rule
 * as an ErrorOr error instead of throwing. Each line is routed by its runtime subtype. Custom
 * lines need only a description. Item lines are first checked against their ItemMaster, whose
 * stored FulfillmentType must equal the line's snapshot. The snapshot then picks one of four rule
 * sets covering SourceItemBomVersionId, KitConfigurationId and WorkOrderLink, and the three
 * BOM-based kinds make a second read from the BOM version to its owning ItemMaster. All reads go
 * through the one injected context without change tracking and are awaited one at a time.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.OrderLines.Validation;

// Implementation of IOrderLineInvariantValidator.
// Dispatches by FulfillmentTypeSnapshot; uses fetched parent ItemMaster.FulfillmentType as source of truth.
public class OrderLineInvariantValidator : IOrderLineInvariantValidator
{
    /// <summary>
    /// Every query here uses AsNoTracking, so validation adds no entities to this context's change
    /// tracker.
    /// </summary>
    private ManagerContext _db;

    public OrderLineInvariantValidator(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Returns the first failing rule for this one line. Only item lines query the database.
    /// </summary>
    public async Task<ErrorOr<Success>> ValidateAsync(
        OrderLine line,
        CancellationToken cancellationToken = default)
    {
        // Dispatch by OrderLine subtype.
        switch (line)
        {
            case CustomOrderLine custom:
                return ValidateCustom(custom);
            case ItemOrderLine item:
                return await ValidateItemAsync(item, cancellationToken).ConfigureAwait(false);
            default:
                // Any subtype other than the two handled kinds fails, so an unhandled OrderLine
                // kind is rejected rather than passing unchecked.
                return Error.Failure(
                    code: "OrderLine.UnknownKind",
                    description: $"Unexpected OrderLine subtype {line.GetType().Name}.");
        }
    }

    public async Task<ErrorOr<Success>> ValidateAsync(
        IEnumerable<OrderLine> lines,
        CancellationToken cancellationToken = default)
    {
        // Lines are checked in order, each awaited before the next, so the shared context never
        // runs two queries at once. The first failing line's errors are returned and later lines
        // are not checked. An empty sequence succeeds.
        foreach (var line in lines)
        {
            var result = await ValidateAsync(line, cancellationToken).ConfigureAwait(false);
            if (result.IsError)
            {
                return result.Errors;
            }
        }

        return Result.Success;
    }

    private async Task<ErrorOr<Success>> ValidateItemAsync(
        ItemOrderLine line,
        CancellationToken cancellationToken)
    {
        // Null and zero are both treated as missing. For example, a null id becomes 0 and fails
        // with ItemMasterRequired before any query runs.
        var itemMasterId = line.ItemMasterId ?? 0;
        if (itemMasterId == 0)
        {
            return OrderLineInvariantErrors.ItemMasterRequired;
        }

        var snapshot = line.FulfillmentTypeSnapshot;

        // Fetch parent ItemMaster.FulfillmentType.
        var parentFulfillmentType = await _db.ItemMasters
            .AsNoTracking()
            .Where(im => im.Id == itemMasterId)
            .Select(im => new
            {
                im.Id,
                im.FulfillmentType,
            })
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        // The projection is null only when no ItemMaster row has this id.
        if (parentFulfillmentType is null)
        {
            return OrderLineInvariantErrors.ItemMasterNotFound(itemMasterId);
        }

        // The stored type is used as the reference rather than the snapshot. A line saved as Kit
        // whose ItemMaster is now Bundle fails here and never reaches the Kit rules.
        if (parentFulfillmentType.FulfillmentType != snapshot)
        {
            // Snapshot disagrees with parent ItemMaster.FulfillmentType.
            return OrderLineInvariantErrors.SnapshotMismatch;
        }

        // This is reached only when the snapshot matches the database, so the branch also reflects
        // the stored type. Enum values outside the four named ones take the failure arm.
        return snapshot switch
        {
            FulfillmentType.Item => ValidatePlainItem(line),
            FulfillmentType.Bundle => await ValidateBundleAsync(line, cancellationToken).ConfigureAwait(false),
            FulfillmentType.Kit => await ValidateKitAsync(line, cancellationToken).ConfigureAwait(false),
            FulfillmentType.KitConfigurable => await ValidateKitConfigurableAsync(line, cancellationToken).ConfigureAwait(false),
            _ => Error.Failure(
                code: "OrderLine.UnknownSnapshot",
                description: $"Unexpected FulfillmentTypeSnapshot {snapshot}."),
        };
    }

    /// <summary>
    /// This rule set needs no database access. Any one of the three fields being set fails the
    /// whole line.
    /// </summary>
    private static ErrorOr<Success> ValidatePlainItem(ItemOrderLine line)
    {
        // Plain Item: SourceItemBomVersionId, KitConfigurationId, WorkOrderLink all null.
        if (line.SourceItemBomVersionId is not null
            || line.KitConfigurationId is not null
            || line.WorkOrderLink is not null)
        {
            return OrderLineInvariantErrors.PlainItemFieldsMustBeNull;
        }

        return Result.Success;
    }

    private async Task<ErrorOr<Success>> ValidateBundleAsync(
        ItemOrderLine line,
        CancellationToken cancellationToken)
    {
        // Bundle: SourceItemBomVersionId not null, KitConfigurationId and WorkOrderLink null, fetched parent FulfillmentType == Bundle.
        if (line.SourceItemBomVersionId is not Guid bomVersionId)
        {
            return OrderLineInvariantErrors.BundleRequiresSourceVersion;
        }

        if (line.KitConfigurationId is not null || line.WorkOrderLink is not null)
        {
            return OrderLineInvariantErrors.BundleFieldsMustBeNull;
        }

        // This is a second lookup, separate from the line's own ItemMaster check above. The
        // referenced BOM version's owning ItemMaster must also be a Bundle.
        var parentFulfillmentType = await GetParentFulfillmentTypeAsync(bomVersionId, cancellationToken).ConfigureAwait(false);
        if (parentFulfillmentType is null || parentFulfillmentType != FulfillmentType.Bundle)
        {
            return OrderLineInvariantErrors.BundleParentMustBeBundle;
        }

        return Result.Success;
    }

    private async Task<ErrorOr<Success>> ValidateKitAsync(
        ItemOrderLine line,
        CancellationToken cancellationToken)
    {
        // Kit: SourceItemBomVersionId not null, KitConfigurationId null, fetched parent FulfillmentType == Kit. WorkOrderLink unconstrained.
        if (line.SourceItemBomVersionId is not Guid bomVersionId)
        {
            return OrderLineInvariantErrors.KitRequiresSourceVersion;
        }

        // WorkOrderLink is not checked here, unlike for bundles, so a kit line may carry one.
        if (line.KitConfigurationId is not null)
        {
            return OrderLineInvariantErrors.KitMustNotHaveConfiguration;
        }

        var parentFulfillmentType = await GetParentFulfillmentTypeAsync(bomVersionId, cancellationToken).ConfigureAwait(false);
        if (parentFulfillmentType is null || parentFulfillmentType != FulfillmentType.Kit)
        {
            return OrderLineInvariantErrors.KitParentMustBeKit;
        }

        return Result.Success;
    }

    private async Task<ErrorOr<Success>> ValidateKitConfigurableAsync(
        ItemOrderLine line,
        CancellationToken cancellationToken)
    {
        // KitConfigurable: SourceItemBomVersionId and KitConfigurationId both not null, fetched parent FulfillmentType == KitConfigurable.
        // WorkOrderLink unconstrained.
        if (line.SourceItemBomVersionId is not Guid bomVersionId)
        {
            // Plain kits use the same error code for a missing BOM version, so callers see one
            // error for both kit kinds.
            return OrderLineInvariantErrors.KitRequiresSourceVersion;
        }

        // This is the only field rule that separates this branch from Kit, which requires the
        // configuration to be null.
        if (line.KitConfigurationId is null)
        {
            return OrderLineInvariantErrors.KitConfigurableRequiresConfiguration;
        }

        var parentFulfillmentType = await GetParentFulfillmentTypeAsync(bomVersionId, cancellationToken).ConfigureAwait(false);
        if (parentFulfillmentType is null || parentFulfillmentType != FulfillmentType.KitConfigurable)
        {
            return OrderLineInvariantErrors.KitConfigurableParentMustMatch;
        }

        return Result.Success;
    }

    /// <summary>
    /// IsNullOrWhiteSpace rejects null, empty and whitespace-only text such as "   ". No other
    /// field of a custom line is checked.
    /// </summary>
    private static ErrorOr<Success> ValidateCustom(CustomOrderLine line)
    {
        // Custom: Description required and non-empty.
        if (string.IsNullOrWhiteSpace(line.Description))
        {
            return OrderLineInvariantErrors.CustomDescriptionRequired;
        }

        return Result.Success;
    }

    // Fetch parent ItemMaster.FulfillmentType via ItemBomVersion navigation. Returns null if ItemBomVersion not found.
    private async Task<FulfillmentType?> GetParentFulfillmentTypeAsync(
        Guid versionId,
        CancellationToken cancellationToken)
    {
        // A single query walks from the version through its BOM to the ItemMaster and reads only
        // the enum value.
        return await _db.ItemBomVersions
            .AsNoTracking()
            .Where(v => v.Id == versionId)
            .Select(v => v.ItemBom.ItemMaster.FulfillmentType)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);
    }
}
