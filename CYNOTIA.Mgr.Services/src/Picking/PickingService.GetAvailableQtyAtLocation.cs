/*
 * Reports how much of one item sits at one location, as a single total and as a per-lot breakdown.
 * One database query loads the matching inventory rows, and the grouping and summing then run in
 * memory on that list.
 */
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

    public async Task<ErrorOr<GetAvailableQtyAtLocationResponse>> GetAvailableQtyAtLocation(int locationId, int itemId)
    {
        // Loads only quantity and lot fields for rows matching both location and item, without
        // change tracking; a row with no lot gets a null lot.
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

        // Rows from the same lot are merged. For example, two rows for lot 7 holding 3 and 5 give
        // one entry with ItemQty 8.
        var availableLots = inventories
            .Where(r => r.Lot != null)
            .GroupBy(r => r.Lot.Id)
            .Select(g =>
            {
                // Every row in the group shares this lot id, so the first row supplies the lot
                // details.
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

        // The total also counts rows without a lot. No matching rows give 0 and an empty list
        // rather than an error.
        return new GetAvailableQtyAtLocationResponse()
        {
            AvailableQty = inventories.Sum(r => r.Quantity),
            AvailableLots = availableLots
        };
    }
}
