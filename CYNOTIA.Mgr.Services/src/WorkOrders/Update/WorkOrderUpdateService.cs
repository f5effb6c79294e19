/*
 * Updates work order headers, by id or by order number and client, and patches selected header
 * fields. Both full-update overloads check the data and resolve the facility, by id or by name.
 * They then hand the order to ProcessUpdateAsync, which validates updatedBy, loads the order,
 * resolves an order process when one is given and overwrites every header field before saving.
 * PatchAsync copies only the provided fields through PatchApplier and saves only when it reports a
 * change.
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
using CYNOTIA.Mgr.Services.WorkOrders.Core.Models;
using CYNOTIA.Mgr.Services.WorkOrders.Update.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Update;

/// <summary>
/// Default implementation of IWorkOrderUpdateService. A full update overwrites every header field
/// (a null clears it); PatchAsync changes only the provided fields allowed by
/// WorkOrderPatchConfiguration.
/// </summary>
public class WorkOrderUpdateService : OrderCommandServiceBase, IWorkOrderUpdateService
{
    public WorkOrderUpdateService(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        IOrderProcessService orderProcessService,
        IClientService clientService,
        IPublisher publisher)
        : base(db, appSettingsService, orderProcessService, clientService, publisher)
    {
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> UpdateAsync(Guid orderId, UpdateWorkOrderWithIds data, UpdateWorkOrderConfig config, string updatedBy)
    {
        // Whether the order exists is not checked here; ProcessUpdateAsync does that after the
        // facility check.
        if (data is null)
        {
            return Error.Validation("General.Validation", "Order data can't be null.");
        }

        // A null FacilityId leaves facilityId null, which clears the order's facility in
        // ProcessUpdateAsync; a given id must exist.
        Guid? facilityId = null;
        if (data.FacilityId is Guid id)
        {
            if (!await _db.Facilities.AnyAsync(f => f.Id == id).ConfigureAwait(false))
            {
                return Error.NotFound("General.NotFound", "Could not find facility.");
            }

            facilityId = id;
        }

        return await ProcessUpdateAsync(orderId, data, new NameOrIdData<Guid>(data.OrderProcessId), facilityId, updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> UpdateAsync(string orderNumber, string client, UpdateWorkOrderWithNames data, UpdateWorkOrderConfig config, string updatedBy)
    {
        if (data is null)
        {
            return Error.Validation("General.Validation", "Order data can't be null.");
        }

        // The order is resolved first, so an unknown order number and client pair fails before the
        // facility lookup.
        var orderId = await GetOrderIdAsync<WorkOrder>(orderNumber, client).ConfigureAwait(false);
        if (orderId.IsError)
        {
            return orderId.Errors;
        }

        Guid? facilityId = null;
        // A blank name clears the facility, while a name that matches no facility is an error.
        if (!string.IsNullOrWhiteSpace(data.Facility))
        {
            facilityId = await _db.Facilities
                .Where(f => f.Name == data.Facility)
                .Select(f => (Guid?)f.Id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

            if (facilityId is null)
            {
                return Error.NotFound("General.NotFound", $"Could not find facility '{data.Facility}'.");
            }
        }

        return await ProcessUpdateAsync(orderId.Value, data, new NameOrIdData<Guid>(data.OrderProcess ?? string.Empty), facilityId, updatedBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> PatchAsync(string orderNumber, string client, PatchWorkOrder data, HashSet<string> providedFields)
    {
        // A null or empty set is rejected rather than treated as an update that changes nothing.
        if (providedFields is null || providedFields.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one property must be provided to apply patch operation.");
        }

        var orderId = await GetOrderIdAsync<WorkOrder>(orderNumber, client).ConfigureAwait(false);
        if (orderId.IsError)
        {
            return orderId.Errors;
        }

        // The id was just resolved by GetOrderIdAsync, so the row is expected to exist; FirstAsync
        // throws if it does not.
        var order = await _db.WorkOrders.FirstAsync(o => o.Id == orderId.Value).ConfigureAwait(false);

        var patchApplyResult = PatchApplier.Apply(data, order, providedFields);
        if (patchApplyResult.IsError)
        {
            return patchApplyResult.Errors;
        }

        // Only when Apply reports a change is UpdatedDateTime stamped and the order saved.
        if (patchApplyResult.Value)
        {
            order.UpdatedDateTime = DateTime.UtcNow;
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return Result.Success;
    }

    private async Task<ErrorOr<Success>> ProcessUpdateAsync(Guid orderId, AddOrUpdateWorkOrderBase data, NameOrIdData<Guid> orderProcessData, Guid? facilityId, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "Updated by can't be blank.");
        }

        var order = await _db.WorkOrders.FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Could not find order.");
        }

        OrderProcess? orderProcess = null;
        // A process is resolved only when a non-blank name or an id is given. Otherwise
        // orderProcess stays null and the order's process is cleared; unlike create, no default
        // process is applied.
        if (orderProcessData.IsNamedData ? !string.IsNullOrWhiteSpace(orderProcessData.Name) : orderProcessData.Id.HasValue)
        {
            var resolved = await ResolveOrderProcessAsync(orderProcessData, OrderProcessType.WorkOrder).ConfigureAwait(false);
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
        // PlacedUtc takes the value as given, so null clears it, whereas create defaults it to the
        // current time.
        order.PlacedUtc = data.PlacedDateTime;
        order.CustomField1 = data.CustomField1 ?? string.Empty;
        order.CustomField2 = data.CustomField2 ?? string.Empty;
        order.CustomField3 = data.CustomField3 ?? string.Empty;
        order.CustomField4 = data.CustomField4 ?? string.Empty;
        order.CustomField5 = data.CustomField5;
        order.OrderProcessId = orderProcess?.Id;
        // A null facilityId from either overload clears the order's facility.
        order.FacilityId = facilityId;
        order.UpdatedBy = updatedBy;
        order.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
