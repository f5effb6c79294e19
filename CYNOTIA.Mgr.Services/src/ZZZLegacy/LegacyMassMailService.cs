/*
 * Puts print messages back into a print station's queue, either the messages whose reference
 * number matches an order of a batch or a given list of message ids. Both entry points look up the
 * station and load the messages tracked, then hand them to QueueAsync. QueueAsync rewrites queue
 * and status, saves once, and only then publishes one change event per message.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Coordinators.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591, CS0618

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     Queues the legacy print messages of a batch's orders (ReferenceNumber is the order number) to a
///     print station for the old print agent; it sends no mail.
/// </summary>
[Obsolete("Drives the old print agent against old order management structures.")]
public class LegacyMassMailService : ILegacyMassMailService
{
    private readonly ManagerContext _db;
    private readonly IPublisher _publisher;

    public LegacyMassMailService(ManagerContext db, IPublisher publisher)
    {
        _db = db;
        _publisher = publisher;
    }

    public async Task<ErrorOr<LegacyMassMailQueueResult>> QueueBatchAsync(int batchId, int printStationId, CancellationToken cancellationToken = default)
    {
        // The batch and station are read without tracking because only the batch's name and order
        // numbers and the station's name are used.
        Batch? batch = await _db.Batches.AsNoTracking().Include(b => b.OrderHeaders)
            .FirstOrDefaultAsync(b => b.Id == batchId, cancellationToken).ConfigureAwait(false);
        if (batch == null)
            return Error.NotFound("General.NotFound", "Could not find batch.");

        PrintStation? station = await _db.PrintStations.AsNoTracking()
            .FirstOrDefaultAsync(ps => ps.Id == printStationId, cancellationToken).ConfigureAwait(false);
        if (station == null)
            return Error.NotFound("General.NotFound", "Could not find print station.");

        // An empty batch gives no order numbers and no messages, so the result is Queued 0 with
        // nothing changed.
        List<string> orderNumbers = batch.OrderHeaders.Select(o => o.OrderNumber).ToList();
        // Messages with a null reference number are left out. The messages are tracked so that
        // QueueAsync's changes are saved.
        List<PrintMessage> messages = await _db.PrintMessages
            .Where(pm => pm.ReferenceNumber != null && orderNumbers.Contains(pm.ReferenceNumber))
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        LegacyMassMailQueueResult result = new() { BatchName = batch.Name };
        List<PrintMessage> queued = new();
        foreach (PrintMessage message in messages)
        {
            // Printed and in-progress messages are only counted; every other status goes back to
            // pending. Example: 5 messages, 2 printed and 1 in progress give AlreadyPrinted 2,
            // AlreadyPrinting 1, Queued 2.
            if (message.PrintStatus == PrintMessageStatus.Printed)
                result.AlreadyPrinted++;
            else if (message.PrintStatus == PrintMessageStatus.InProgress)
                result.AlreadyPrinting++;
            else
                queued.Add(message);
        }

        result.Queued = await QueueAsync(queued, station, cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Unlike the batch path, the status isn't checked, so printed messages are queued again too.
    /// Ids with no message are ignored as long as at least one is found, and the result carries
    /// only Queued.
    /// </summary>
    public async Task<ErrorOr<LegacyMassMailQueueResult>> RequeueMessagesAsync(IReadOnlyList<int> printMessageIds, int printStationId, CancellationToken cancellationToken = default)
    {
        PrintStation? station = await _db.PrintStations.AsNoTracking()
            .FirstOrDefaultAsync(ps => ps.Id == printStationId, cancellationToken).ConfigureAwait(false);
        if (station == null)
            return Error.NotFound("General.NotFound", "Could not find print station.");

        List<int> ids = printMessageIds.ToList();
        List<PrintMessage> messages = await _db.PrintMessages.Where(pm => ids.Contains(pm.Id))
            .ToListAsync(cancellationToken).ConfigureAwait(false);
        if (messages.Count == 0)
            return Error.NotFound("General.NotFound", "Could not find print messages.");

        return new LegacyMassMailQueueResult { Queued = await QueueAsync(messages, station, cancellationToken).ConfigureAwait(false) };
    }

    private async Task<int> QueueAsync(List<PrintMessage> messages, PrintStation station, CancellationToken cancellationToken)
    {
        foreach (PrintMessage message in messages)
        {
            // The message refers to the station by its name, not its id.
            message.Queue = station.Name;
            message.PrintStatus = PrintMessageStatus.Pending;
            message.PrintedDateTime = null;
        }

        // Events go out only after the save, so a handler that reads the message sees it pending.
        // If the save throws, no event is published.
        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        foreach (PrintMessage message in messages)
            await _publisher.Publish(new PrintMessageChangedEvent(message.Id), cancellationToken).ConfigureAwait(false);
        return messages.Count;
    }
}
