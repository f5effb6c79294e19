/*
 * Declares history log queries for three kinds of order, one keyed by int and sales and work
 * orders keyed by Guid, each returning HistoryLog entities without an ErrorOr wrapper.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.HistoryLogs;

public interface IHistoryLogService
{
    Task<IEnumerable<HistoryLog>> GetOrderHistoryAsync(int orderId);
    Task<IEnumerable<HistoryLog>> GetSalesOrderHistoryAsync(Guid orderId);
    Task<IEnumerable<HistoryLog>> GetWorkOrderHistoryAsync(Guid orderId);
}
