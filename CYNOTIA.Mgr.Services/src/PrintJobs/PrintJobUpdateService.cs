/*
 * Applies a partial update to one print job. PatchApplier.Apply gets the patch data, the tracked
 * entity and the names of the fields the caller provided. It returns either errors or a flag
 * telling whether anything changed. The timestamp, the save and the PrintJobChangedEvent happen
 * only when the flag is true, so an unchanged patch still returns Success without writing.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst.Events.PrintJobs;
using CYNOTIA.Mgr.Services.PrintJobs.Models;

namespace CYNOTIA.Mgr.Services.PrintJobs;

public class PrintJobUpdateService : IPrintJobUpdateService
{
    private readonly ManagerContext db;
    private readonly IPublisher publisher;

    public PrintJobUpdateService(ManagerContext db, IPublisher publisher)
    {
        this.db = db;
        this.publisher = publisher;
    }

    public async Task<ErrorOr<Success>> PatchAsync(Guid printJobId, PatchPrintJob data, HashSet<string> providedFields)
    {
        // An empty field set is rejected before any database read.
        if (providedFields.Count == 0)
        {
            return Error.Validation(description: "At least one property must be provided to apply patch operation.");
        }

        var printJob = await db.PrintJobs
            .FirstOrDefaultAsync(p => p.Id == printJobId)
            .ConfigureAwait(false);

        if (printJob == null)
        {
            return PrintJobErrors.NotFound;
        }

        var updated = PatchApplier.Apply(data, printJob, providedFields);

        if (updated.IsError)
        {
            // Applier errors are returned as they are; nothing is saved, and no event is
            // published.
            return updated.Errors;
        }

        if (updated.Value)
        {
            printJob.UpdatedDateTime = DateTime.UtcNow;

            await db.SaveChangesAsync().ConfigureAwait(false);

            await publisher.Publish(new PrintJobChangedEvent(printJob.Id)).ConfigureAwait(false);
        }

        return Result.Success;
    }
}
