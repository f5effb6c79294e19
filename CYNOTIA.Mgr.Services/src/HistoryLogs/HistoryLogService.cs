/*
 * Returns the HistoryLog rows of an order, given its key in one of three order tables:
 * OrderHeaders with an int id, and SalesOrders and WorkOrders with Guid ids. Each public method
 * reads only the order number and then hands it to one shared query that filters HistoryLogs by
 * that number. Both steps use AsNoTracking, so the returned rows are detached, and changing them
 * does not mark anything for this context to save.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;

#pragma warning disable CS0618 // HistoryLog is obsolete but still stored.

namespace CYNOTIA.Mgr.Services.HistoryLogs;

/// <summary>
/// Default implementation of IHistoryLogService. History rows name their order by number, so each
/// lookup resolves the order's number first; an unknown order gives an empty list. Rows come
/// oldest first.
/// </summary>
public class HistoryLogService : IHistoryLogService
{
    private readonly ManagerContext _db;

    public HistoryLogService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<IEnumerable<HistoryLog>> GetOrderHistoryAsync(int orderId)
    {
        // Projects only OrderNumber. FirstOrDefaultAsync yields null when no order has this id,
        // and the helper turns that into an empty list.
        string? orderNumber = await _db.OrderHeaders
            .AsNoTracking()
            .Where(o => o.Id == orderId)
            .Select(o => o.OrderNumber)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        return await GetHistoryByOrderNumberAsync(orderNumber).ConfigureAwait(false);
    }

    public async Task<IEnumerable<HistoryLog>> GetSalesOrderHistoryAsync(Guid orderId)
    {
        string? orderNumber = await _db.SalesOrders
            .AsNoTracking()
            .Where(o => o.Id == orderId)
            .Select(o => o.OrderNumber)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        return await GetHistoryByOrderNumberAsync(orderNumber).ConfigureAwait(false);
    }

    public async Task<IEnumerable<HistoryLog>> GetWorkOrderHistoryAsync(Guid orderId)
    {
        string? orderNumber = await _db.WorkOrders
            .AsNoTracking()
            .Where(o => o.Id == orderId)
            .Select(o => o.OrderNumber)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        return await GetHistoryByOrderNumberAsync(orderNumber).ConfigureAwait(false);
    }

    private async Task<IEnumerable<HistoryLog>> GetHistoryByOrderNumberAsync(string? orderNumber)
    {
        // Covers both a missing order and an order whose number is null or empty. History rows
        // that have an empty OrderNumber are therefore never returned as any order's history.
        if (string.IsNullOrEmpty(orderNumber))
        {
            return [];
        }

        return await _db.HistoryLogs
            .AsNoTracking()
            .Where(h => h.OrderNumber == orderNumber)
            .OrderBy(h => h.RecordDateTime)
            .ThenBy(h => h.Id)
            .ToListAsync()
            .ConfigureAwait(false);
    }
}
