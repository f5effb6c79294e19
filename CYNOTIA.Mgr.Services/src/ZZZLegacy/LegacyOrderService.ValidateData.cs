/*
 * Validates a legacy add-or-update order request and resolves the records it refers to into a
 * ValidatedOrderData result, returning the first error it meets as an ErrorOr error. Checks run in
 * a fixed order: cheap header rules, then one pass over the order lines that rejects bad lines and
 * gathers item, device and pick location ids into sets. Each non-empty id set is then checked with
 * one database query. After that come single-record lookups for area, cart type, batch, cart
 * compartment and cell group, and, when the customer portal setting is on, the client whose prefix
 * builds the final order number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.ZZZLegacy.NewerModels;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyOrderService : ILegacyOrderService
{
    /// <summary>
    /// Only reads from _db, _locationService and _appSettingsService, and stops at the first
    /// failing rule, so later checks don't run once an earlier one fails.
    /// </summary>
    public async Task<ErrorOr<ValidatedOrderData>> ValidateDataAsync(LegacyAddOrUpdateOrder? data)
    {
        // Easier to do this here than to do it with every new order call.

        var shipDateMin = new DateTime(1753, 1, 1, hour: 0, minute: 0, second: 0, kind: DateTimeKind.Utc);

        #region Validations

        if (data == null)
        {
            return Error.Validation("General.Validation", "Order data can't be null.");
        }

        if (string.IsNullOrWhiteSpace(data.OrderNumber))
        {
            return Error.Validation("General.Validation", "Order number can't be blank.");
        }

        if (data.OrderLines == null || !data.OrderLines.Any())
        {
            return Error.Validation("General.Validation", "Order can't be created without lines.");
        }

        // Cross-field rules on the header run before any lookup, so a bad batch/compartment
        // combination is reported even if the ids don't exist.
        if (data.BatchId == null && data.CartCompartmentId != null)
        {
            return Error.Validation("General.Validation", "Order can't be assigned to a cart compartment if it's not on a batch.");
        }

        if (data.BatchId != null && data.OrderPickMethod == OrderPickMethod.SinglePickOnly)
        {
            return Error.Validation("General.Validation", "Order can't belong to a batch when its pick method is Single Pick Only.");
        }

        // A batched order needs at least one way to be placed: for example BatchId 5 with
        // CartTypeId, CartCompartmentId and CellGroupId all null fails here.
        if (data.BatchId != null && data.CartTypeId == null && data.CartCompartmentId == null && data.CellGroupId == null)
        {
            return Error.Validation("General.Validation", "Order can't belong to a batch without a cart type, cart compartment, or cell group.");
        }

        // Create and ship dates share the same UTC floor, shipDateMin; a null date skips the
        // check.
        if (data.CreateDateTime != null && data.CreateDateTime < shipDateMin)
        {
            return Error.Validation("General.Validation", $"Create date can't be earlier than {shipDateMin}.");
        }

        if (data.ShipDateTime != null && data.ShipDateTime < shipDateMin)
        {
            return Error.Validation("General.Validation", $"Ship date can't be earlier than {shipDateMin}.");
        }

        var validatedOrderData = new ValidatedOrderData();

        // Used to validate the item exists.
        var itemIds = new HashSet<int>();

        // Used to validate the device exists.
        var deviceIds = new HashSet<int>();

        // Used to validate that order line numbers don't appear more than once.
        var lineNumbers = new HashSet<int>();

        // Used to validate that the pick location is a thing.
        var pickLocationIds = new HashSet<int>();

        // Get the configured unknown location id.
        var unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);

        // One pass both rejects bad lines and collects ids, so the database is hit per id set
        // rather than per line.
        foreach (var orderLine in data.OrderLines)
        {
            if (orderLine.Quantity < 1)
            {
                return Error.Validation("General.Validation", "Order line quantity must be greater than zero.");
            }

            if (orderLine.LineNumber < 1)
            {
                return Error.Validation("General.Validation", "Order line number must be greater than zero.");
            }
            
            // The duplicate check runs before the add below, so line numbers 1, 2, 1 fail on the
            // third line with "found duplicate line number 1".
            if (lineNumbers.Contains(orderLine.LineNumber))
            {
                return Error.Validation("General.Validation", $"Order line numbers must be unique, found duplicate line number {orderLine.LineNumber}.");
            }
            
            // itemIds is a set, so several lines with the same item give one id in the query.
            itemIds.Add(orderLine.ItemMasterId);
            lineNumbers.Add(orderLine.LineNumber);

            if (orderLine.DeviceId != null)
            {
                deviceIds.Add(orderLine.DeviceId.Value);
            }

            if (orderLine.PickLocationId != null)
            {
                // The configured unknown location is refused as an explicit pick location and
                // reported as a Conflict, not a Validation error.
                if (orderLine.PickLocationId == unknownLocationId)
                {
                    return Error.Conflict("General.Conflict", $"Can't manually assign the {_locationService.GetUnknownLocationName()} location as a pick location.");
                }
                
                pickLocationIds.Add(orderLine.PickLocationId.Value);
            }
        }


        // One query for all item ids; only the ids that exist come back.
        var foundItemIds = await _db.ItemMasters
            .Where(i => itemIds.Contains(i.Id))
            .Select(i => i.Id)
            .ToListAsync()
            .ConfigureAwait(false);
        
        // When none of the requested items exist, this generic message is returned instead of the
        // list of ids below.
        if (!foundItemIds.Any()) // this is a problem because it shouldn't happen.
        {
            return Error.NotFound("General.NotFound", "Could not find items to associate with order lines.");
        }

        // Set minus found ids: itemIds {3, 7} with found [3] leaves 7, giving "Could not find
        // items with the following IDs: 7." The query is lazy and is walked again by string.Join.
        var missingItemIds = itemIds.Where(i => !foundItemIds.Contains(i));
        
        if (missingItemIds.Any())
        {
            var missingIdsString = string.Join(", ", missingItemIds);
            return Error.NotFound("General.NotFound", $"Could not find items with the following IDs: {missingIdsString}.");
        }
        
        // Device lookup runs only when at least one line names a device; lines without DeviceId
        // are allowed.
        if (deviceIds.Any())
        {
            var foundDeviceIds = await _db.Devices
                .Where(d => deviceIds.Contains(d.Id))
                .Select(d => d.Id)
                .ToListAsync()
                .ConfigureAwait(false);
            
            if (!foundDeviceIds.Any()) // this is a problem because it doesn't really make any sense for an order to have lines yet no devices.
            {
                return Error.NotFound("General.NotFound", "Could not find devices to associate with order lines.");
            }

            var missingDeviceIds = deviceIds.Where(d => !foundDeviceIds.Contains(d));

            if (missingDeviceIds.Any())
            {
                var missingIdsString = string.Join(", ", missingDeviceIds);
                return Error.NotFound("General.NotFound", $"Could not find devices with the following IDs: {missingIdsString}.");
            }
        }
        
        // Same found/missing pattern as items and devices, applied to pick locations, and only
        // when a line sets one.
        if (pickLocationIds.Any())
        {
            var foundPickLocIds = await _db.Locations
                .Where(l => pickLocationIds.Contains(l.Id))
                .Select(d => d.Id)
                .ToListAsync()
                .ConfigureAwait(false);
            
            if (!foundPickLocIds.Any())
            {
                return Error.NotFound("General.NotFound", "Could not find pick locations to associate with order lines.");
            }

            var missingPickLocIds = pickLocationIds.Where(d => !foundPickLocIds.Contains(d));

            if (missingPickLocIds.Any())
            {
                var missingIdsString = string.Join(", ", missingPickLocIds);
                return Error.NotFound("General.NotFound", $"Could not find pick locations with the following IDs: {missingIdsString}.");
            }
        }

        #endregion

        #region Fetch FKs and their names

        // Area and batch keep both id and name in the result; cart type, compartment and cell
        // group keep only the id.
        if (data.AreaId != null)
        {
            var area = await _db.Areas
                .Where(a => a.Id == data.AreaId)
                .Select(a => new IdNamePair<int, string>(a.Id, a.Name))
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            
            if (area == null)
            {
                return Error.NotFound("General.NotFound", "Could not find area.");
            }

            validatedOrderData.AreaId = area.Id;
            validatedOrderData.AreaName = area.Name;
        }

        if (data.CartTypeId != null)
        {
            // OfType<int?> makes FirstOrDefaultAsync yield null rather than 0 when no row matches,
            // which the null check below relies on.
            validatedOrderData.CartTypeId = await _db.CartTypes
                .Where(ct => ct.Id == data.CartTypeId)
                .Select(ct => ct.Id)
                .OfType<int?>()
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            
            if (validatedOrderData.CartTypeId == null)
            {
                return Error.NotFound("General.NotFound", "Could not find cart type.");
            }
        }

        // The batch lookup is separate from the header rules above, which only checked whether
        // BatchId was set.
        if (data.BatchId != null)
        {
            var batch = await _db.Batches
                .Where(b => b.Id == data.BatchId)
                .Select(b => new IdNamePair<int, string>(b.Id, b.Name))
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            
            if (batch == null)
            {
                return Error.NotFound("General.NotFound", "Could not find batch.");
            }

            validatedOrderData.BatchId = batch.Id;
            validatedOrderData.BatchName = batch.Name;
        }

        if (data.CartCompartmentId != null)
        {
            // Same nullable projection as cart type, so a missing compartment shows up as null.
            validatedOrderData.CartCompartmentId = await _db.CartCompartments
                .Where(c => c.Id == data.CartCompartmentId)
                .Select(c => c.Id)
                .OfType<int?>() 
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            
            if (validatedOrderData.CartCompartmentId == null)
            {
                return Error.NotFound("General.NotFound", "Could not find cart compartment.");
            }
        }

        if (data.CellGroupId != null)
        {
            // The cell group id is looked up in CellPickGroups, using the same nullable
            // projection.
            validatedOrderData.CellGroupId = await _db.CellPickGroups
                .Where(g => g.Id == data.CellGroupId)
                .Select(g => g.Id)
                .OfType<int?>() 
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            
            if (validatedOrderData.CellGroupId == null)
            {
                return Error.NotFound("General.NotFound", "Could not find cell group.");
            }
        }
        #endregion

        // The raw order number is the default and is replaced only in customer portal mode below.
        validatedOrderData.FinalizedOrderNumber = data.OrderNumber;
        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        
        // With CustomerPortal on, every order must name an existing client; with it off, ClientId
        // is ignored and left unset in the result.
        if (appSettings.CustomerPortal)
        {
            if (data.ClientId == null)
            {
                return Error.Validation("General.Validation", "Client is required when using the Client Portal.");
            }
            
            var clientId = data.ClientId.Value;
            // AsNoTracking is used because the client is only read for its id and prefix.
            var client = await _db.Clients
                .AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == clientId)
                .ConfigureAwait(false);
            
            if (client == null)
            {
                return Error.NotFound("General.NotFound", "Could not find client.");
            }

            validatedOrderData.ClientId = client.Id;
            // The client prefix and order number are joined with a hyphen: Prefix "AC" and order
            // number "1001" give "AC-1001".
            validatedOrderData.FinalizedOrderNumber = $"{client.Prefix}-{data.OrderNumber}";
        }

        return validatedOrderData;
    }
}
