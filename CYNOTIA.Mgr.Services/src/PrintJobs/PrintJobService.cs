/*
 * Creates, updates, deletes and requeues print jobs through ManagerContext, and reports changes
 * through the Mediator publisher. Validation failures come back as PrintJobErrors values rather
 * than exceptions. Create, update and reprint save through the change tracker and publish a
 * PrintJobChangedEvent only after SaveChangesAsync returns. Both delete overloads share
 * ProcessDeleteAsync, which works through the ids in chunks of _chunkSize. For each chunk it
 * publishes one deleted event per id, then removes the chunk with a set-based delete.
 */
using Dapper;
using ErrorOr;
using LinqKit;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Events.PrintJobs;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.PrintJobs.Models;

namespace CYNOTIA.Mgr.Services.PrintJobs;

public class PrintJobService : IPrintJobService
{
    private readonly ManagerContext db;
    private readonly IPublisher publisher;
    /// <summary>
    /// Largest number of ids per delete chunk, which keeps each Contains query bounded; for
    /// example, 4500 ids run as chunks of 2000, 2000 and 500.
    /// </summary>
    private const int _chunkSize = 2000;

    public PrintJobService(ManagerContext db, IPublisher publisher)
    {
        this.db = db;
        this.publisher = publisher;
    }

    public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdatePrintJob data, string createdBy)
    {
        if (data == null)
        {
            return PrintJobErrors.DataNull;
        }

        // An empty id is rejected before the lookup, so Guid.Empty never reaches the existence
        // query.
        if (data.DocumentId == Guid.Empty)
        {
            return PrintJobErrors.DocumentIdRequired;
        }

        // AsNoTracking with AnyAsync checks that the document exists without loading or tracking
        // it.
        var documentExists = await db.Documents
            .AsNoTracking()
            .AnyAsync(d => d.Id == data.DocumentId)
            .ConfigureAwait(false);

        if (!documentExists)
        {
            return PrintJobErrors.DocumentNotFound(data.DocumentId);
        }

        // UpdatedBy is taken from createdBy, and Status and UpdatedDateTime keep the entity's
        // defaults because nothing here sets them.
        var printJob = new PrintJob
        {
            DocumentId = data.DocumentId,
            PrintPurposeId = data.PrintPurposeId,
            AssignedPrintStationId = data.AssignedPrintStationId,
            PrintBatchId = data.PrintBatchId,
            Sequence = data.Sequence,
            UpdatedBy = createdBy,
        };

        db.PrintJobs.Add(printJob);
        await db.SaveChangesAsync().ConfigureAwait(false);

        // Published only after the save, so the event refers to a stored job; the returned Id is
        // read after SaveChangesAsync.
        await publisher.Publish(new PrintJobChangedEvent(printJob.Id)).ConfigureAwait(false);

        return printJob.Id;
    }

    /// <summary>
    /// Overwrites all four editable fields, so a null in data clears the stored value; DocumentId
    /// is never changed by an update.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(AddOrUpdatePrintJob data, string updatedBy)
    {
        if (data == null)
        {
            return PrintJobErrors.DataNull;
        }

        // Tracked query, so the property assignments below are written by SaveChangesAsync.
        var printJob = await db.PrintJobs
            .FirstOrDefaultAsync(p => p.Id == data.Id)
            .ConfigureAwait(false);

        if (printJob == null)
        {
            return PrintJobErrors.NotFound;
        }

        printJob.PrintPurposeId = data.PrintPurposeId;
        printJob.AssignedPrintStationId = data.AssignedPrintStationId;
        printJob.PrintBatchId = data.PrintBatchId;
        printJob.Sequence = data.Sequence;
        printJob.UpdatedDateTime = DateTime.UtcNow;
        printJob.UpdatedBy = updatedBy;

        await db.SaveChangesAsync().ConfigureAwait(false);

        await publisher.Publish(new PrintJobChangedEvent(printJob.Id)).ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Checks existence first so that a missing id returns NotFound. The list overload skips this
    /// check: it publishes deleted events and runs the delete even for ids that match no row.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(Guid printJobId)
    {
        var exists = await db.PrintJobs
            .AsNoTracking()
            .AnyAsync(p => p.Id == printJobId)
            .ConfigureAwait(false);

        if (!exists)
        {
            return PrintJobErrors.NotFound;
        }

        // This overload takes no token, so the delete runs with CancellationToken.None and cannot
        // be cancelled.
        await ProcessDeleteAsync(new List<Guid> { printJobId }, CancellationToken.None).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(IReadOnlyList<Guid> printJobIds, CancellationToken cancellationToken = default)
    {
        if (printJobIds == null)
        {
            return PrintJobErrors.IdsNull;
        }

        // An empty list succeeds without publishing anything or touching the database.
        if (printJobIds.Count == 0)
        {
            return Result.Success;
        }

        await ProcessDeleteAsync(printJobIds, cancellationToken).ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Requeues a print job by resetting it to Ready and clearing PrintedUtc.
    /// The provided reprintTrigger is invoked with the job payload.
    /// </summary>
    public async Task<ErrorOr<Success>> ReprintAsync(Guid printJobId, System.Action<PrintJobReprint>? reprintTrigger)
    {
        // Document is included because the reprint payload below reads its fields.
        var printJob = await db.PrintJobs
            .Include(pj => pj.Document)
            .FirstOrDefaultAsync(pj => pj.Id == printJobId)
            .ConfigureAwait(false);

        if (printJob == null)
        {
            return PrintJobErrors.NotFound;
        }

        // Only Status, PrintedUtc and UpdatedDateTime change; UpdatedBy keeps its earlier value.
        printJob.Status = PrintJobStatus.Ready;
        printJob.PrintedUtc = null;
        printJob.UpdatedDateTime = DateTime.UtcNow;

        await db.SaveChangesAsync().ConfigureAwait(false);

        await publisher.Publish(new PrintJobChangedEvent(printJob.Id)).ConfigureAwait(false);

        // The trigger runs after the save and the changed event, and is skipped when null. A null
        // document name is sent as an empty string.
        reprintTrigger?.Invoke(new PrintJobReprint
        {
            PrintJobId = printJob.Id,
            DocumentId = printJob.Document.Id,
            DocumentName = printJob.Document.Name ?? string.Empty,
            DocumentKind = printJob.Document.Kind,
            DataFormat = printJob.Document.DataFormat,
            ReferenceNumber = printJob.Document.RefNumber,
        });

        return Result.Success;
    }

    /// <summary>
    /// Each chunk's delete runs as its own statement, apart from SaveChangesAsync. If cancellation
    /// or a failure stops the loop, earlier chunks stay deleted and their events stay published.
    /// </summary>
    private async Task ProcessDeleteAsync(IReadOnlyList<Guid> printJobIds, CancellationToken cancellationToken)
    {
        foreach (var idChunk in printJobIds.Chunk(_chunkSize))
        {
            // Published before the delete, so listeners can release rows that still reference the job.
            foreach (var id in idChunk)
                await publisher.Publish(new PrintJobDeletedEvent(id), cancellationToken).ConfigureAwait(false);

            // ExecuteDeleteAsync sends one DELETE for the chunk straight to the database. PrintJob
            // entities this context already tracks are not marked as deleted.
            await db.PrintJobs
                .Where(p => idChunk.Contains(p.Id))
                .ExecuteDeleteAsync(cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
