/*
 * Creates an order fulfillment for a fulfillable consolidation. Two public overloads check the
 * caller and input, and they turn the request into a consolidation id. ProcessCreateAsync then
 * loads that consolidation and rejects terminal statuses. It numbers the fulfillment one past the
 * order's highest existing number and applies shipment details, packages and tags. All of this is
 * saved with one SaveChangesAsync, and events are published only after that save, so a failed save
 * raises no events.
 */
using Dapper;
using ErrorOr;

using Mediator;

using  Microsoft.EntityFrameworkCore;

using  CYNOTIA.Mgr.Dom.Entities;
using  CYNOTIA.Mgr.Dom.Entities.Enums;
using  CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using  CYNOTIA.Mgr.Services.Abst.Events.ShippingPackages;
using  CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using  CYNOTIA.Mgr.Services.OrderFulfillments.Create.Models;
using  CYNOTIA.Mgr.Services.Tags;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Create;

public class OrderFulfillmentCreateService : IOrderFulfillmentCreateService
{
    /// <summary>
    /// The one context used for the reads, the new entity and the save; the mappers receive it as
    /// well.
    /// </summary>
    private readonly Dom.ManagerContext _db;
    private readonly IPublisher _publisher;
    private readonly ITagService _tagService;

    public OrderFulfillmentCreateService(Dom.ManagerContext db, IPublisher publisher, ITagService tagService)
    {
        _db = db;
        _publisher = publisher;
        _tagService = tagService;
    }

    /// <summary>
    /// Both checks return validation errors before any database access; whether the id exists is
    /// checked later in ProcessCreateAsync.
    /// </summary>
    public async Task<ErrorOr<Guid>> CreateAsync(CreateOrderFulfillmentWithIds data,
                                                 CreateOrderFulfillmentConfig config, string createdBy)
    {
        if (string.IsNullOrWhiteSpace(createdBy))
            return Error.Validation("General.Validation",
                                    "User associated with the operation can't be blank.");

        if (data.FulfillableConsolidationId == Guid.Empty)
            return Error.Validation("General.Validation",
                                    "FulfillableConsolidationId is required.");

        return await ProcessCreateAsync(data.FulfillableConsolidationId, data, config, createdBy).ConfigureAwait(false);
    }

    /// <summary>
    /// A blank or whitespace-only number is rejected before the lookup.
    /// </summary>
    public async Task<ErrorOr<Guid>> CreateAsync(CreateOrderFulfillmentWithNames data,
                                                 CreateOrderFulfillmentConfig config, string createdBy)
    {
        if (string.IsNullOrWhiteSpace(createdBy))
            return Error.Validation("General.Validation",
                                    "User associated with the operation can't be blank.");

        if (string.IsNullOrWhiteSpace(data.PickTicketConsolidationNumber))
            return Error.Validation("General.Validation",
                                    "PickTicketConsolidationNumber is required.");

        // Projecting to Guid? makes a missing row come back as null rather than Guid.Empty, so the
        // not-found case can be told apart.
        var consolidationId = await _db.FulfillableConsolidations
                                       .AsNoTracking()
                                       .Where(c => c.PickTicketConsolidationNumber ==
                                                   data.PickTicketConsolidationNumber)
                                       .Select(c => (Guid?)c.Id)
                                       .FirstOrDefaultAsync()
                                       .ConfigureAwait(false);

        if (consolidationId is null)
            return Error.NotFound("General.NotFound",
                                  $"Could not find fulfillable consolidation '{data.PickTicketConsolidationNumber}'.");

        return await ProcessCreateAsync(consolidationId.Value, data, config, createdBy).ConfigureAwait(false);
    }

    /// <summary>
    /// Shared path for both overloads; consolidationId must be non-empty, and createdBy must
    /// already be validated.
    /// </summary>
    private async Task<ErrorOr<Guid>> ProcessCreateAsync(Guid consolidationId, CreateOrderFulfillmentBase data,
                                                        CreateOrderFulfillmentConfig config, string createdBy)
    {
        // A no-tracking projection reads only the needed columns; a consolidation with no order
        // gets an empty OrderNumber, which gives numbers such as "-OF-1".
        var consolidation = await _db.FulfillableConsolidations
                                     .AsNoTracking()
                                     .Where(c => c.Id == consolidationId)
                                     .Select(c => new
                                     {
                                         c.OrderId, c.Status, c.Sequence, c.Notes,
                                         OrderNumber = c.Order == null ? string.Empty : c.Order.OrderNumber
                                     })
                                     .FirstOrDefaultAsync()
                                     .ConfigureAwait(false);

        // Reached when the id overload gets an unknown id, or when the row disappears after the
        // name lookup.
        if (consolidation is null)
            return Error.NotFound("General.NotFound", "Could not find fulfillable consolidation.");

        // Completed and Cancelled stop the create; every other status passes.
        if (consolidation.Status is PickTicketConsolidationStatus.Completed
                                 or PickTicketConsolidationStatus.Cancelled)
            return Error.Conflict("General.Conflict",
                                  $"Consolidation is in terminal status '{consolidation.Status}' and cannot accept new fulfillments.");

        // The cast to int? makes MaxAsync return null for an order with no fulfillments rather
        // than throw.
        var maxSequence = await _db.OrderFulfillments
                                   .Where(of => of.OrderId == consolidation.OrderId)
                                   .MaxAsync(of => (int?)of.FulfillmentNumber)
                                   .ConfigureAwait(false);

        // Example: existing numbers 1, 2 and 3 give 4, and order "A100" then yields "A100-OF-4";
        // no fulfillments gives 1.
        var fulfillmentSequence = (maxSequence ?? 0) + 1;

        var now = DateTime.UtcNow;

        // Sequence and Notes are copied from the consolidation, and both timestamps share one
        // UtcNow value.
        var entity = new OrderFulfillment
        {
            OrderId = consolidation.OrderId,
            FulfillableConsolidationId = consolidationId,
            FulfillmentNumber = fulfillmentSequence,
            OrderFulfillmentNumber = $"{consolidation.OrderNumber}-OF-{fulfillmentSequence}",
            Status = config.OnHold ? OrderFulfillmentStatus.OnHold : OrderFulfillmentStatus.Available,
            Sequence = consolidation.Sequence,
            Notes = consolidation.Notes,

            UpdatedBy = createdBy, UpdatedDateTime = now, CreatedDateTime = now
        };

        ShipmentDetailsMapper.Apply(entity, data.ShipmentDetails, _db);

        // A package error returns at once, before the entity is added, so nothing is saved; on
        // success Value lists the packages used for events below.
        var packagesResult = await ShippingPackagesMapper.ApplyAsync(entity, consolidationId, data.ShippingPackages,
                                                                     _db, _tagService, createdBy)
                                                         .ConfigureAwait(false);

        if (packagesResult.IsError)
            return packagesResult.Errors;

        // Tags in the request are resolved and attached to the new entity's Tags collection.
        await _tagService.ResolveAndAttachAsync(entity.Tags, data.Tags, createdBy).ConfigureAwait(false);

        // The entity is added only after every mapping step has succeeded, and the single save
        // commits everything the context tracks.
        _db.OrderFulfillments.Add(entity);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // One ShippingPackageAddedEvent per package, published before the fulfillment's own create
        // event.
        foreach (var package in packagesResult.Value)
            await _publisher.Publish(new ShippingPackageAddedEvent(package.Id)).ConfigureAwait(false);

        await _publisher.Publish(new OrderFulfillmentCreateEvent(entity.Id)).ConfigureAwait(false);

        return entity.Id;
    }
}
