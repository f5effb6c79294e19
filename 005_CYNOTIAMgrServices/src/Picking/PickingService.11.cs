using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;
using CYNOTIA.Mgr.Services.Shared.Models;
using ErrorOr;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{

    /// <summary>
    /// Lists stock of one item at one location in a facility, excluding locations whose type name
    /// matches LocationType.System in any letter case, with any open pick ticket, assignee, lot and
    /// inventory type.
    /// </summary>
    private async Task<ErrorOr<IReadOnlyList<PickTicketInventory>>> _FetchAvailablePickTicketVariants(int itemId, int locationId, int facilityId, int userGroupId)
    {
        // The group is loaded first so its AllowPicking flag can be folded into every row; a
        // missing group fails the whole call rather than returning an empty list.
        var userGroup = await _db.UserGroups.FirstOrDefaultAsync(ug => ug.Id == userGroupId).ConfigureAwait(false);
        if (userGroup == null)
        {
            return Error.Failure(description: "User group not found.");
        }
        // Left join on item and lot: each inventory row appears once per pick ticket line with the
        // same item and lot, or once with no ticket. A row with two matching ticket lines is
        // returned twice, so summing LocationPickQty across results can overcount.
        return await _db.Inventories.Where(
            i => i.FacilityId == facilityId &&
            i.ItemMasterId == itemId &&
            i.LocationId == locationId &&
            string.Compare(i.Location.LocationType.Name, LocationType.System, StringComparison.OrdinalIgnoreCase) != 0
            ).Select(i => new
            {
                i.Quantity,
                i.Location.LocationClassType,
                i.AllowExpiredOut,
                i.Lot,
                ShippingPreferenceEnum = i.Item.ShippingPreference,
                i.ItemMasterId,
                itemMaster = i.Item,
                i.InventoryType
            }).GroupJoin(
                _db.PickTicketItems.Where(pti => pti.ItemMasterId == itemId),
                inv => new { inv.ItemMasterId, inv.Lot },
                pti => new { pti.ItemMasterId, pti.Lot },
                (inv, pti) => new { inv, pti }
                ).SelectMany(
                temp => temp.pti.DefaultIfEmpty(),
                (temp, pti) => new PickTicketInventory
                {
                    PickTicketId = pti == null ? null : pti.PickTicketId,
                    ItemId = temp.inv.ItemMasterId,
                    LocationPickQty = temp.inv.Quantity,
                    LocationClassType = temp.inv.LocationClassType,
                    AllowExpiredOut = temp.inv.AllowExpiredOut,
                    ShippingPreferenceEnum = temp.inv.itemMaster.ShippingPreference,
                    IsKit = temp.inv.itemMaster.IsKit,
                    IsPickable = userGroup.AllowPicking || pti != null,
                    Lot = temp.inv.Lot == null ? null : new ServiceLot()
                    {
                        Id = temp.inv.Lot.Id,
                        LotNumber = temp.inv.Lot.LotNumber,
                        ExpirationDate = temp.inv.Lot.ExpirationDate,
                        LotCreatedDateTime = temp.inv.Lot.CreatedDateTime.ToString("MM/dd/yyyy")
                    },
                    InventoryType = temp.inv.InventoryType == null ? null : new CYNOTIA.Mgr.Services.Shared.Models.InventoryType()
                    {
                        Id = temp.inv.InventoryType.Id,
                        Name = temp.inv.InventoryType.Name
                    },
                    AssignedUser = pti == null ? null : pti.PickTicket.AssignedUser == null ? null : new CYNOTIA.Mgr.Services.Shared.Models.User()
                    {
                        Id = pti.PickTicket.AssignedUser.Id,
                        Username = pti.PickTicket.AssignedUser.Username,
                        FirstName = pti.PickTicket.AssignedUser.FirstName,
                        LastName = pti.PickTicket.AssignedUser.LastName,
                    },
                    UserGroupId = pti == null ? null : pti.PickTicket.AssignedUserId == null ? null : pti.PickTicket.AssignedUser.UserGroupId,
                    AssignedUserId = pti == null ? null : pti.PickTicket.AssignedUserId
                }).ToListAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Totals quantity for an item at a location across all inventory rows, including rows with no
    /// lot, and breaks the lotted part down per lot. Facility and location type are not filtered
    /// here.
    /// </summary>
    public async Task<ErrorOr<GetAvailableQtyAtLocationResponse>> GetAvailableQtyAtLocation(int locationId, int itemId)
    {
        var inventories = await _db.Inventories.AsNoTracking().Where(
            i => i.LocationId == locationId &&
            i.ItemMasterId == itemId
            ).Select(i => new
            {
                i.Quantity,
                Lot = i.Lot == null ? null : new
                {
                    i.Lot.Id,
                    i.Lot.LotNumber,
                    i.Lot.ExpirationDate,
                    i.Lot.CreatedDateTime
                }
            }).ToListAsync().ConfigureAwait(false);

        // Rows without a lot count toward AvailableQty but appear in no lot entry, so
        // AvailableLots can sum to less than the total. Example: lot A 5 and 3, unlotted 2 gives
        // one lot with 8 and a total of 10.
        var availableLots = inventories
            .Where(r => r.Lot != null)
            .GroupBy(r => r.Lot.Id)
            .Select(g =>
            {
                // All rows in a group share one lot id, so the first row's lot fields stand for
                // the group.
                var lot = g.First().Lot;
                return new ServiceLot()
                {
                    Id = lot.Id,
                    ItemQty = g.Sum(r => r.Quantity),
                    LotNumber = lot.LotNumber,
                    LotExpirationDateTime = lot.ExpirationDate?.ToString("MM/dd/yyyy") ?? string.Empty,
                    LotCreatedDateTime = lot.CreatedDateTime.ToString("MM/dd/yyyy") ?? string.Empty
                };
            }).ToList();

        // With no matching rows the total is 0 and the lot list is empty.
        return new GetAvailableQtyAtLocationResponse()
        {
            AvailableQty = inventories.Sum(r => r.Quantity),
            AvailableLots = availableLots
        };
    }
}
