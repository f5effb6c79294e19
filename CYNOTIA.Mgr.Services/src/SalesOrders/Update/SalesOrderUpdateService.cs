/*
 * Changes the header of an existing sales order. Both UpdateAsync overloads locate the order,
 * either by record id or by number and client, and call ProcessUpdateAsync. That method checks the
 * updater, loads the order, resolves an order process only when one is given, overwrites every
 * header field and saves. PatchAsync finds the order by number and client, lets PatchApplier copy
 * the provided fields, and saves only when that reports a change. No method here publishes an
 * event.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.OrderProcesses;
using CYNOTIA.Mgr.Services.Orders;
using CYNOTIA.Mgr.Services.SalesOrders.Core.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Update.Models;

namespace CYNOTIA.Mgr.Services.SalesOrders.Update;

/// <summary>
/// Default implementation of ISalesOrderUpdateService. A full update overwrites every header field
/// (a null clears it); PatchAsync changes only the provided fields allowed by
/// SalesOrderPatchConfiguration.
/// </summary>
public class SalesOrderUpdateService : OrderCommandServiceBase, ISalesOrderUpdateService
{
    public SalesOrderUpdateService(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        IOrderProcessService orderProcessService,
        IClientService clientService,
        IPublisher publisher)
        : base(db, appSettingsService, orderProcessService, clientService, publisher)
    {
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> UpdateAsync(Guid orderRecordId, UpdateSalesOrderWithIds data, UpdateSalesOrderConfig config, string? updatedBy)
    {
        if (data is null)
        {
            return Error.Validation("General.Validation", "Order data can't be null.");
        }

        return await ProcessUpdateAsync(orderRecordId, data, new NameOrIdData<Guid>(data.OrderProcessId), updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> UpdateAsync(string orderNumber, string client, UpdateSalesOrderWithNames data, UpdateSalesOrderConfig config, string? updatedBy)
    {
        if (data is null)
        {
            return Error.Validation("General.Validation", "Order data can't be null.");
        }

        // The order lookup runs before updatedBy is checked. A blank updatedBy with an unknown
        // order number therefore returns the lookup's errors, not the blank-updater error.
        var orderId = await GetOrderIdAsync<SalesOrder>(orderNumber, client).ConfigureAwait(false);
        if (orderId.IsError)
        {
            return orderId.Errors;
        }

        // A null OrderProcess becomes an empty name, which ProcessUpdateAsync treats as no process
        // and so clears OrderProcessId.
        return await ProcessUpdateAsync(orderId.Value, data, new NameOrIdData<Guid>(data.OrderProcess ?? string.Empty), updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> PatchAsync(string orderNumber, string client, PatchSalesOrder data, HashSet<string> providedFields)
    {
        // An empty or null set is rejected before any query.
        if (providedFields is null || providedFields.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one property must be provided to apply patch operation.");
        }

        var orderId = await GetOrderIdAsync<SalesOrder>(orderNumber, client).ConfigureAwait(false);
        if (orderId.IsError)
        {
            return orderId.Errors;
        }

        // The id comes from GetOrderIdAsync, so FirstAsync is used; it throws if the row has since
        // disappeared.
        var order = await _db.SalesOrders.FirstAsync(o => o.Id == orderId.Value).ConfigureAwait(false);

        // The Value of the result is read as whether anything changed, and only then is the order
        // saved.
        var patchApplyResult = PatchApplier.Apply(data, order, providedFields);
        if (patchApplyResult.IsError)
        {
            return patchApplyResult.Errors;
        }

        if (patchApplyResult.Value)
        {
            // PatchAsync takes no user, so UpdatedBy keeps its stored value while the timestamp is
            // refreshed.
            order.UpdatedDateTime = DateTime.UtcNow;
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return Result.Success;
    }

    private async Task<ErrorOr<Success>> ProcessUpdateAsync(Guid orderId, AddOrUpdateSalesOrderBase data, NameOrIdData<Guid> orderProcessData, string? updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "Updated by can't be blank.");
        }

        var order = await _db.SalesOrders.FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Could not find order.");
        }

        OrderProcess? orderProcess = null;
        // A name counts only when it is not blank, and an id only when it has a value. For
        // example, OrderProcess "  " skips resolution, leaves orderProcess null and clears the
        // stored process.
        if (orderProcessData.IsNamedData ? !string.IsNullOrWhiteSpace(orderProcessData.Name) : orderProcessData.Id.HasValue)
        {
            // Uses ResolveOrderProcessAsync restricted to fulfillable processes, and any failure
            // returns before a field is changed.
            var resolved = await ResolveOrderProcessAsync(orderProcessData, OrderProcessType.Fulfillable).ConfigureAwait(false);
            if (resolved.IsError)
            {
                return resolved.Errors;
            }

            orderProcess = resolved.Value;
        }

        order.ClientOrderNumber = data.ClientOrderNumber ?? string.Empty;
        order.Sequence = data.Sequence;
        order.Notes = data.Notes ?? string.Empty;
        order.ExternalId = data.ExternalId ?? string.Empty;
        order.ExternalSystem = data.ExternalSystem ?? string.Empty;
        order.Barcode = data.Barcode ?? string.Empty;
        order.SalesChannel = data.SalesChannel;
        order.Brand = data.Brand;
        order.GiftMessage = data.GiftMessage;
        // Unlike create, a null PlacedDateTime is stored as null here instead of the current time.
        order.PlacedUtc = data.PlacedDateTime;
        order.ShipByUtc = data.ShipByDateTime;
        order.CustomField1 = data.CustomField1 ?? string.Empty;
        order.CustomField2 = data.CustomField2 ?? string.Empty;
        order.CustomField3 = data.CustomField3 ?? string.Empty;
        order.CustomField4 = data.CustomField4 ?? string.Empty;
        order.CustomField5 = data.CustomField5;
        // A null orderProcess clears the order's process.
        order.OrderProcessId = orderProcess?.Id;
        order.UpdatedBy = updatedBy;
        order.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
