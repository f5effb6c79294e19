/*
 * Declares a single cancellable query that returns batch build grid rows typed by a SQL view
 * model.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Models;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Services.PickTicketBatches.Reporting;

public interface IPickTicketBatchReportingService
{
    Task<IReadOnlyList<PickTicketBatchBuildView>> GetBatchBuildGridRowsAsync(
        CancellationToken ct);
}
