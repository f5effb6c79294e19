/*
 * Changes stored order fulfillments through the database context and announces some changes
 * through the mediator publisher. Metadata sync copies the sequence, notes and custom fields from
 * the owning order. The two full-update overloads load a fulfillment with its shipment details and
 * addresses, by number or by id, and both hand off to one shared routine. The patch path writes
 * the named fields and, if asked, the tags. Each path returns validation or not-found errors
 * before it changes anything, and it publishes only after saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Mediator;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.Abst.Events.ShippingPackages;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.OrderFulfillments.Update.Models;
using CYNOTIA.Mgr.Services.Tags;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Update;

public class OrderFulfillmentUpdateService : IOrderFulfillmentUpdateService
{
    private readonly ManagerContext _db;
    private readonly IPublisher _publisher;
    private readonly ITagService _tagService;

    public OrderFulfillmentUpdateService(ManagerContext db, IPublisher publisher, ITagService tagService)
    {
        _db = db;
        _publisher = publisher;
        _tagService = tagService;
    }

    /// <summary>
    /// Overwrites the fulfillment's sequence, notes and five custom fields with the order's current
    /// values. The order is read untracked because it is only a source. The fulfillment is tracked,
    /// so SaveChangesAsync persists what is copied onto it. Tags are not touched.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateMetadataAsync(UpdateOrderFulfillmentMetadata data, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "Updated by cannot be blank.");
        }

        // OfType limits the match to fulfillable orders, so an id that belongs to some other kind
        // of order returns NotFound, just as a missing id does.
        var order = await _db.Orders.AsNoTracking().OfType<Dom.Entities.Abstract.FulfillableOrder>()
            .FirstOrDefaultAsync(o => o.Id == data.OrderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Can't find fulfillable order when updating order fulfillment.");
        }


        var fulfillment = await _db.OrderFulfillments.FirstOrDefaultAsync(o => o.Id == data.OrderFulfillmentId).ConfigureAwait(false);
        if (fulfillment is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order fulfillment.");
        }

        fulfillment.Sequence = order.Sequence;
        fulfillment.Notes = order.Notes;
        fulfillment.CustomField1 = order.CustomField1;
        fulfillment.CustomField2 = order.CustomField2;
        fulfillment.CustomField3 = order.CustomField3;
        fulfillment.CustomField4 = order.CustomField4;
        fulfillment.CustomField5 = order.CustomField5;
        fulfillment.UpdatedBy = updatedBy;
        fulfillment.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        // Published only after the save has completed, and it carries both the fulfillment id and
        // the order id.
        await _publisher.Publish(new OrderFulfillmentStateChangedEvent(fulfillment.Id, fulfillment.OrderId)).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(string fulfillmentNumber, UpdateOrderFulfillmentWithNames data, UpdateOrderFulfillmentConfig config, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(fulfillmentNumber))
        {
            return Error.Validation("General.Validation", "Fulfillment number can't be blank.");
        }

        // Both address navigations are loaded with the shipment details, so they are tracked when
        // ProcessUpdateAsync passes the fulfillment to the mappers.
        var fulfillment = await _db.OrderFulfillments
            .Include(of => of.ShipmentDetails)!.ThenInclude(sd => sd!.ToAddress)
            .Include(of => of.ShipmentDetails)!.ThenInclude(sd => sd!.FromAddress)
            .FirstOrDefaultAsync(f => f.OrderFulfillmentNumber == fulfillmentNumber)
            .ConfigureAwait(false);

        if (fulfillment is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find fulfillment {fulfillmentNumber}.");
        }

        return await ProcessUpdateAsync(fulfillment, data, updatedBy).ConfigureAwait(false);
    }

    /// <summary>
    /// Same flow as the number-based overload, keyed by id instead, and with no blank-value check
    /// before the query.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(Guid fulfillmentId, UpdateOrderFulfillmentWithIds data, UpdateOrderFulfillmentConfig config, string updatedBy)
    {
        var fulfillment = await _db.OrderFulfillments
            .Include(of => of.ShipmentDetails)!.ThenInclude(sd => sd!.ToAddress)
            .Include(of => of.ShipmentDetails)!.ThenInclude(sd => sd!.FromAddress)
            .FirstOrDefaultAsync(f => f.Id == fulfillmentId)
            .ConfigureAwait(false);

        if (fulfillment is null)
        {
            return Error.NotFound("General.NotFound", "Could not find fulfillment.");
        }

        return await ProcessUpdateAsync(fulfillment, data, updatedBy).ConfigureAwait(false);
    }

    /// <summary>
    /// providedFields names the properties of data the caller actually sent. A null or empty set is
    /// rejected before any query runs.
    /// </summary>
    public async Task<ErrorOr<Success>> PatchAsync(string fulfillmentNumber, PatchFulfillment data, HashSet<string> providedFields)
    {
        if (string.IsNullOrWhiteSpace(fulfillmentNumber))
        {
            return Error.Validation("General.Validation", "Fulfillment number can't be blank.");
        }

        if (providedFields is null || providedFields.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one field must be provided.");
        }

        var fulfillment = await _db.OrderFulfillments
            .FirstOrDefaultAsync(f => f.OrderFulfillmentNumber == fulfillmentNumber)
            .ConfigureAwait(false);

        if (fulfillment is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find fulfillment {fulfillmentNumber}.");
        }

        // An error from applying the patch returns before tags or saving. On success, Value
        // reports whether any fulfillment property changed, and the save below depends on it.
        var patchResult = PatchApplier.Apply(data, fulfillment, providedFields);
        if (patchResult.IsError)
        {
            return patchResult.Errors;
        }

        // Tags are set through the tag service rather than the patch applier. A Tags entry that is
        // provided but null is skipped, so this call leaves the existing tags as they are.
        if (providedFields.Contains(nameof(PatchFulfillment.Tags)) && data.Tags is not null)
        {
            var tagsResult = await _tagService.SetEntityTagsAsync(
                fulfillment.Id,
                TaggableEntityType.OrderFulfillment,
                data.Tags.ToList()).ConfigureAwait(false);
            if (tagsResult.IsError)
            {
                return tagsResult.Errors;
            }
        }

        // Only a reported property change stamps UpdatedDateTime and saves. A patch that changes
        // no property leaves the row's timestamp as it was.
        if (patchResult.Value)
        {
            fulfillment.UpdatedDateTime = DateTime.UtcNow;
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return Result.Success;
    }

    /// <summary>
    /// Shared body of both UpdateAsync overloads, which works on either input type because it reads
    /// only base members. A package-mapping error returns before this method's SaveChangesAsync and
    /// before any event or tag work.
    /// </summary>
    private async Task<ErrorOr<Success>> ProcessUpdateAsync(Dom.Entities.OrderFulfillment fulfillment, Update.Models.UpdateOrderFulfillmentBase data, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "Updated by cannot be blank.");
        }

        // Notes is replaced exactly as sent, so a null value clears the existing notes.
        fulfillment.Notes = data.Notes;
        fulfillment.UpdatedBy = updatedBy;
        fulfillment.UpdatedDateTime = DateTime.UtcNow;

        ShipmentDetailsMapper.Apply(fulfillment, data.ShipmentDetails, _db);
        // On success, the result holds the packages the mapper added, which are used for the
        // events after the save.
        var packagesResult = await ShippingPackagesMapper.ApplyAsync(fulfillment, fulfillment.FulfillableConsolidationId, data.ShippingPackages, _db, _tagService, updatedBy).ConfigureAwait(false);
        if (packagesResult.IsError)
        {
            return packagesResult.Errors;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        // One ShippingPackageAddedEvent is published per added package, after the save, so each
        // event's id refers to a stored row.
        foreach (var pkg in packagesResult.Value)
        {
            await _publisher.Publish(new ShippingPackageAddedEvent(pkg.Id)).ConfigureAwait(false);
        }

        // Tags are set only for a non-empty list, so a null or empty list leaves the tags
        // untouched. This step runs after the save, so a tag error is returned with the
        // fulfillment changes already stored.
        if (data.Tags?.Count > 0)
        {
            var tagsResult = await _tagService.SetEntityTagsAsync(fulfillment.Id, TaggableEntityType.OrderFulfillment, data.Tags.ToList()).ConfigureAwait(false);
            if (tagsResult.IsError)
            {
                return tagsResult.Errors;
            }
        }

        return Result.Success;
    }
}
