/*
 * Declares producing an inventory aging report from its form data, returned as an ErrorOr result.
 */
using ErrorOr;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

namespace CYNOTIA.Mgr.Services.Inventories.Reporting;

public interface IInventoryAgingReportingService
{
    Task<ErrorOr<InventoryAgingReport>> GetInventoryAgingAsync(
        ReportInventoryAgingFormData data);
}
