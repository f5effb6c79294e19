using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Services.PickTicketBatches.Reporting;

/// <summary>
/// Written for IPickTicketBatchReportingService (not shipped): reads the SQL Server view
/// PickTicketBatchBuildView, in the view's row order. The view exists on SQL Server only.
/// </summary>
public class PickTicketBatchReportingService : IPickTicketBatchReportingService
{
    private readonly ManagerContext _db;

    public PickTicketBatchReportingService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<IReadOnlyList<PickTicketBatchBuildView>> GetBatchBuildGridRowsAsync(CancellationToken ct)
    {
        return await _db.PickTicketBatchBuildViewItems
            .AsNoTracking()
            .OrderBy(v => v.RowNumber)
            .ToListAsync(ct)
            .ConfigureAwait(false);
    }
}
