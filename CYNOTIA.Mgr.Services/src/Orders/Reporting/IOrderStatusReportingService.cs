/*
 * Declares a daily order-status report built from ReportDailyOrderStatusFormData.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Orders.Reporting.Models;

namespace CYNOTIA.Mgr.Services.Orders.Reporting;

public interface IOrderStatusReportingService
{
    Task<ErrorOr<DailyOrderStatusReport>> GetDailyOrderStatusAsync(ReportDailyOrderStatusFormData data);

}
