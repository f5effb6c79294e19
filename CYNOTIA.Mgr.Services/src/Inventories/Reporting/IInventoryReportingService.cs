/*
 * Declares building an inventory summary, a list of InventoryDisplay rows, from form data, with
 * failures returned as ErrorOr errors.
 */
using ErrorOr;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

namespace CYNOTIA.Mgr.Services.Inventories.Reporting;

public interface IInventoryReportingService
{
    Task<ErrorOr<List<InventoryDisplay>>> GetInventorySummaryAsync(
        ReportInventorySummaryFormData data);
}
