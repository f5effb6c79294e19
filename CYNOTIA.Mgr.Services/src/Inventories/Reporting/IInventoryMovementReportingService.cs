/*
 * Declares producing an inventory movement report from the submitted form data, with failures
 * returned as ErrorOr errors.
 */
using ErrorOr;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

namespace CYNOTIA.Mgr.Services.Inventories.Reporting;

public interface IInventoryMovementReportingService
{
    Task<ErrorOr<InventoryMovementReport>> GetInventoryMovementAsync(
        ReportInventoryMovementFormData data);
}
