/*
 * Serves the legacy print API over PrintMessage rows. Queries map entities to LegacyPrintJob and
 * LegacyImportPrinter, and list results come back in ascending Id order. Every write saves first
 * and then publishes one event per affected message: PrintMessageChangedEvent for inserts, updates
 * and status changes, and PrintMessageDeletedEvent for removals. Device-based calls resolve the
 * device to a print station name, which is then compared with the message Queue.
 */
using Mediator;
using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Coordinators.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591, CS0618

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     Legacy print messages for the old print agent. A message's Queue holds the print station name;
///     changes and removals are published so that OldPrintingCoordinator carries them to the print job.
/// </summary>
[Obsolete("This is used for legacy web APIs only.")]
public class LegacyPrintingService : ILegacyPrintingService
{
    private readonly ManagerContext _db;
    private readonly IPublisher _publisher;

    public LegacyPrintingService(ManagerContext db, IPublisher publisher)
    {
        _db = db;
        _publisher = publisher;
    }

    public async Task<List<LegacyImportPrinter>> GetPrintersAsync()
    {
        // Printers are returned sorted by name.
        List<Printer> printers = await _db.Printers.AsNoTracking().OrderBy(p => p.Name).ToListAsync().ConfigureAwait(false);
        return printers.Select(ToLegacyPrinter).ToList();
    }

    public async Task<List<LegacyImportPrinter>> GetPrintersByDeviceAsync(string device)
    {
        // A device with no station gets an empty list rather than an error.
        PrintStation? station = await GetStationOfDeviceAsync(device).ConfigureAwait(false);
        if (station == null)
            return new List<LegacyImportPrinter>();

        // This filters printers rather than joining the two station slots. If both slots hold the
        // same printer, it appears once.
        List<Printer> printers = await _db.Printers.AsNoTracking()
            .Where(p => p.Id == station.Printer1Id || p.Id == station.Printer2Id)
            .ToListAsync().ConfigureAwait(false);
        return printers.Select(ToLegacyPrinter).ToList();
    }

    public async Task<LegacyPrintJob?> GetPrintJobAsync(int id)
    {
        // Returns null when no message has this id.
        PrintMessage? message = await Messages().FirstOrDefaultAsync(pm => pm.Id == id).ConfigureAwait(false);
        return message == null ? null : ToLegacyPrintJob(message);
    }

    public async Task<IEnumerable<LegacyPrintJob>> GetPrintJobsAsync(IEnumerable<int> ids)
    {
        // The ids are copied to a list once so the query can test membership against it. An empty
        // id list gives an empty result.
        List<int> idList = ids.ToList();
        return await ListAsync(Messages().Where(pm => idList.Contains(pm.Id))).ConfigureAwait(false);
    }

    public Task<List<LegacyPrintJob>> GetPrintMessagesAsync()
        => ListAsync(Messages().Where(pm => pm.PrintStatus == PrintMessageStatus.Pending));

    public Task<List<LegacyPrintJob>> GetPrintMessagesByDateAsync(DateTime date)
    {
        // The window runs from midnight of the given day up to, but not including, midnight of the
        // next day. For example, 15:30 on a day covers that whole day. The DateTime kind is left
        // as it is.
        DateTime from = date.Date;
        DateTime to = from.AddDays(1);
        return ListAsync(Messages().Where(pm => pm.CreateDateTime >= from && pm.CreateDateTime < to));
    }

    public Task<List<LegacyPrintJob>> GetPrintMessagesByDeviceAndReferenceAsync(string device, string referenceNumber)
        => GetPrintMessagesByDeviceAndReferenceNumberAsync(device, referenceNumber, false);

    public async Task<List<LegacyPrintJob>> GetPrintMessagesByDeviceAndReferenceNumberAsync(string device, string referenceNumber, bool all)
    {
        // An unknown device gives an empty station name, which then matches messages stored with
        // an empty Queue.
        string station = await GetPrintStationByDeviceAsync(device).ConfigureAwait(false);
        IQueryable<PrintMessage> query = Messages().Where(pm => pm.Queue == station && pm.ReferenceNumber == referenceNumber);
        // Unless all is set, only Printed messages are dropped, so Pending and Error messages are
        // still returned.
        if (!all)
            query = query.Where(pm => pm.PrintStatus != PrintMessageStatus.Printed);
        return await ListAsync(query).ConfigureAwait(false);
    }

    public Task<List<LegacyPrintJob>> GetPrintMessagesByDeviceAndReferencePrinter1Async(string device, string referenceNumber)
        => GetByDefaultPrinterAsync(device, referenceNumber, DefaultPrinter.Printer1);

    public Task<List<LegacyPrintJob>> GetPrintMessagesByDeviceAndReferencePrinter2Async(string device, string referenceNumber)
        => GetByDefaultPrinterAsync(device, referenceNumber, DefaultPrinter.Printer2);

    public Task<List<LegacyPrintJob>> GetPrintMessagesByPrintQueueAsync(string queue)
        => ListAsync(Messages().Where(pm => pm.Queue == queue && pm.PrintStatus == PrintMessageStatus.Pending));

    public Task<List<LegacyPrintJob>> GetPrintMessagesByReferenceNumberAsync(string refNumber)
        => ListAsync(Messages().Where(pm => pm.ReferenceNumber == refNumber));

    public async Task<string> GetPrintStationByDeviceAsync(string device)
    {
        PrintStation? station = await GetStationOfDeviceAsync(device).ConfigureAwait(false);
        // An empty string means no station. Callers test it with IsNullOrEmpty.
        return station?.Name ?? string.Empty;
    }

    public async Task<LegacyImportResponse> InsertAndPrintAsync(LegacyPrintJob job, string device)
    {
        string station = await GetPrintStationByDeviceAsync(device).ConfigureAwait(false);
        if (string.IsNullOrEmpty(station))
            return LegacyImportResponse.Error("No print station found for device {0}", device);

        // The caller's job object is changed: its queue becomes the device's station and its
        // status becomes Pending.
        job.PrintQueue = station;
        job.PrintStatus = PrintMessageStatus.Pending;
        return await InsertPrintJobAsync(job).ConfigureAwait(false);
    }

    public async Task<LegacyImportResponse> InsertMultiplePrintJobsAsync(List<LegacyPrintJob> jobs)
    {
        // Each job is resolved, including its printer lookup, before anything is added. All jobs
        // are then saved in one SaveChangesAsync. An empty list saves nothing and reports 0 jobs.
        List<PrintMessage> messages = new();
        foreach (LegacyPrintJob job in jobs)
        {
            PrintMessage message = new();
            await ApplyAsync(job, message).ConfigureAwait(false);
            messages.Add(message);
        }

        _db.PrintMessages.AddRange(messages);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        // Events are published after the save, so the ids sent are the ones the database assigned.
        await PublishChangedAsync(messages.Select(m => m.Id)).ConfigureAwait(false);
        return LegacyImportResponse.Success("{0} print jobs inserted", messages.Count);
    }

    public async Task<LegacyImportResponse> InsertPrintJobAsync(LegacyPrintJob message)
    {
        PrintMessage entity = new();
        await ApplyAsync(message, entity).ConfigureAwait(false);
        _db.PrintMessages.Add(entity);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        // The new id is written back to the caller's job and is also the success text of the
        // response.
        message.Id = entity.Id;
        await PublishChangedAsync([entity.Id]).ConfigureAwait(false);
        return LegacyImportResponse.Success(entity.Id.ToString());
    }

    public Task<LegacyImportResponse> MarkMultiplePrintJobsPrintedAsync(List<int> ids)
        => SetStatusAsync(ids, PrintMessageStatus.Printed);

    public Task<LegacyImportResponse> MarkPrintJobErroredAsync(int id)
        => SetStatusAsync([id], PrintMessageStatus.Error);

    public async Task<LegacyImportResponse> MarkPrintJobForReprintAsync(int id, Action<ReprintMessage> reprintAction)
    {
        // The message is tracked so the reset can be saved, and its printer is loaded so the
        // callback can receive the printer name.
        PrintMessage? message = await Messages(tracked: true).FirstOrDefaultAsync(pm => pm.Id == id).ConfigureAwait(false);
        if (message == null)
            return LegacyImportResponse.Error("Print message {0} not found", id);

        message.PrintStatus = PrintMessageStatus.Pending;
        message.PrintedDateTime = null;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        await PublishChangedAsync([message.Id]).ConfigureAwait(false);

        // The callback runs only after the save and publish succeed. Its message already has
        // Printed false and PrintedDateTime null.
        reprintAction(new ReprintMessage
        {
            Id = message.Id,
            Printed = false,
            DocumentName = message.DocumentName ?? string.Empty,
            PrintQueue = message.Queue,
            DocumentType = message.DocumentType,
            ReferenceNumber = message.ReferenceNumber ?? string.Empty,
            Printer = message.Printer?.Name ?? string.Empty,
            eCommerceStore = message.eCommerceStore ?? string.Empty,
            CreateDateTime = message.CreateDateTime,
            PrintedDateTime = message.PrintedDateTime,
            CustomField1 = message.CustomField1,
            CustomField2 = message.CustomField2,
            CustomField3 = message.CustomField3,
            CustomField4 = message.CustomField4,
            CustomField5 = message.CustomField5,
        });
        return LegacyImportResponse.Success();
    }

    public Task<LegacyImportResponse> MarkPrintJobPrintedAsync(int id)
        => SetStatusAsync([id], PrintMessageStatus.Printed);

    public async Task<LegacyImportResponse> PrintMessageAsync(string referenceNumber)
    {
        // Every message with this reference is requeued, whatever its status, and each keeps its
        // current queue.
        List<PrintMessage> messages = await Messages(tracked: true)
            .Where(pm => pm.ReferenceNumber == referenceNumber).ToListAsync().ConfigureAwait(false);
        if (messages.Count == 0)
            return LegacyImportResponse.Error("No print messages found for {0}", referenceNumber);

        return await QueueAsync(messages, null).ConfigureAwait(false);
    }

    public async Task<LegacyImportResponse> PrintMessageAsync(string referenceNumber, string device)
    {
        string station = await GetPrintStationByDeviceAsync(device).ConfigureAwait(false);
        if (string.IsNullOrEmpty(station))
            return LegacyImportResponse.Error("No print station found for device {0}", device);

        List<PrintMessage> messages = await Messages(tracked: true)
            .Where(pm => pm.ReferenceNumber == referenceNumber).ToListAsync().ConfigureAwait(false);
        if (messages.Count == 0)
            return LegacyImportResponse.Error("No print messages found for {0}", referenceNumber);

        // All messages of the reference are moved to the device's station before being set back to
        // Pending.
        return await QueueAsync(messages, station).ConfigureAwait(false);
    }

    public async Task<LegacyImportResponse> RemovePrintJobAsync(List<int> ids)
    {
        // No printer is loaded here because the rows are only deleted.
        List<PrintMessage> messages = await _db.PrintMessages.Where(pm => ids.Contains(pm.Id)).ToListAsync().ConfigureAwait(false);
        return await RemoveAsync(messages).ConfigureAwait(false);
    }

    public async Task<LegacyImportResponse> RemovePrintJobByReferenceNumbersAsync(List<string> referenceNumbers)
    {
        // Messages with no reference number are excluded, so a null entry in the list removes
        // nothing.
        List<PrintMessage> messages = await _db.PrintMessages
            .Where(pm => pm.ReferenceNumber != null && referenceNumbers.Contains(pm.ReferenceNumber))
            .ToListAsync().ConfigureAwait(false);
        return await RemoveAsync(messages).ConfigureAwait(false);
    }

    public async Task<LegacyImportResponse> UpdatePrintMessageAsync(LegacyPrintJob job)
    {
        // ApplyAsync overwrites every field, including status and printer. An empty printer name
        // clears PrinterId.
        PrintMessage? message = await _db.PrintMessages.FirstOrDefaultAsync(pm => pm.Id == job.Id).ConfigureAwait(false);
        if (message == null)
            return LegacyImportResponse.Error("Print message {0} not found", job.Id);

        await ApplyAsync(job, message).ConfigureAwait(false);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        await PublishChangedAsync([message.Id]).ConfigureAwait(false);
        return LegacyImportResponse.Success();
    }

    private IQueryable<PrintMessage> Messages(bool tracked = false)
    {
        // The printer is included so the mappers can read Printer.Name. Untracked reads are the
        // default, and writers ask for tracked: true.
        IQueryable<PrintMessage> query = _db.PrintMessages.Include(pm => pm.Printer);
        return tracked ? query : query.AsNoTracking();
    }

    private static async Task<List<LegacyPrintJob>> ListAsync(IQueryable<PrintMessage> query)
    {
        List<PrintMessage> messages = await query.OrderBy(pm => pm.Id).ToListAsync().ConfigureAwait(false);
        return messages.Select(ToLegacyPrintJob).ToList();
    }

    private async Task<List<LegacyPrintJob>> GetByDefaultPrinterAsync(string device, string referenceNumber, DefaultPrinter printer)
    {
        string station = await GetPrintStationByDeviceAsync(device).ConfigureAwait(false);
        // This is the device-and-reference query without printed messages, narrowed further to one
        // default-printer slot.
        return await ListAsync(Messages().Where(pm => pm.Queue == station && pm.ReferenceNumber == referenceNumber
            && pm.DefaultPrinter == printer && pm.PrintStatus != PrintMessageStatus.Printed)).ConfigureAwait(false);
    }

    private async Task<PrintStation?> GetStationOfDeviceAsync(string device)
    {
        // Devices without a print station are skipped, and the station of the first matching
        // device is taken.
        return await _db.Devices.AsNoTracking()
            .Where(d => d.Name == device && d.PrintStation != null)
            .Select(d => d.PrintStation)
            .FirstOrDefaultAsync().ConfigureAwait(false);
    }

    private async Task<LegacyImportResponse> QueueAsync(List<PrintMessage> messages, string? station)
    {
        foreach (PrintMessage message in messages)
        {
            // A null station keeps each message's existing queue.
            if (station != null)
                message.Queue = station;
            // Status and printed time are reset so the agent treats the message as not yet
            // printed.
            message.PrintStatus = PrintMessageStatus.Pending;
            message.PrintedDateTime = null;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        await PublishChangedAsync(messages.Select(m => m.Id)).ConfigureAwait(false);
        return LegacyImportResponse.Success("{0} print messages queued", messages.Count);
    }

    private async Task<LegacyImportResponse> SetStatusAsync(List<int> ids, PrintMessageStatus status)
    {
        // Ids with no row are skipped without error, and an error is returned only when none
        // match. For example, with ids 4 and 9 where only 4 exists, message 4 is updated and the
        // call reports success.
        List<PrintMessage> messages = await _db.PrintMessages.Where(pm => ids.Contains(pm.Id)).ToListAsync().ConfigureAwait(false);
        if (messages.Count == 0)
            return LegacyImportResponse.Error("Print message {0} not found", string.Join(",", ids));

        foreach (PrintMessage message in messages)
        {
            message.PrintStatus = status;
            // Only Printed stamps a UTC time. Error leaves PrintedDateTime as it was.
            if (status == PrintMessageStatus.Printed)
                message.PrintedDateTime = DateTime.UtcNow;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        await PublishChangedAsync(messages.Select(m => m.Id)).ConfigureAwait(false);
        return LegacyImportResponse.Success();
    }

    private async Task<LegacyImportResponse> RemoveAsync(List<PrintMessage> messages)
    {
        if (messages.Count == 0)
            return LegacyImportResponse.Error("No print messages found");

        // The events are captured before RemoveRange so each keeps the message id and its
        // SourcePrintJobId.
        List<PrintMessageDeletedEvent> events = messages.Select(m => new PrintMessageDeletedEvent(m.Id, m.SourcePrintJobId)).ToList();
        _db.PrintMessages.RemoveRange(messages);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        // Events are published one at a time after the delete is saved. A failing publish leaves
        // the rows already deleted.
        foreach (PrintMessageDeletedEvent evt in events)
            await _publisher.Publish(evt).ConfigureAwait(false);
        return LegacyImportResponse.Success("{0} print messages removed", messages.Count);
    }

    private async Task PublishChangedAsync(IEnumerable<int> ids)
    {
        // The ids are taken into a list first, so a deferred Select over saved entities is
        // enumerated only once.
        foreach (int id in ids.ToList())
            await _publisher.Publish(new PrintMessageChangedEvent(id)).ConfigureAwait(false);
    }

    private async Task ApplyAsync(LegacyPrintJob job, PrintMessage message)
    {
        message.PrintStatus = job.PrintStatus;
        message.DocumentName = job.DocumentName;
        message.DocumentData = job.DocumentData;
        message.DocumentType = job.DocumentType;
        message.ReferenceNumber = job.ReferenceNumber;
        message.DefaultPrinter = job.DefaultPrinter;
        // A null queue is stored as an empty string.
        message.Queue = job.PrintQueue ?? string.Empty;
        message.eCommerceStore = job.eCommerceStore;
        message.CreateDateTime = job.CreateDateTime;
        message.PrintedDateTime = job.PrintedDateTime;
        message.CustomField1 = job.CustomField1;
        message.CustomField2 = job.CustomField2;
        message.CustomField3 = job.CustomField3;
        message.CustomField4 = job.CustomField4;
        message.CustomField5 = job.CustomField5;
        message.PaperSize = job.PaperSize;
        message.TrackingNumber = job.TrackingNumber;
        // An unknown or empty printer name leaves PrinterId null. The lookup runs one query per
        // job.
        message.PrinterId = string.IsNullOrEmpty(job.Printer)
            ? null
            : await _db.Printers.Where(p => p.Name == job.Printer).Select(p => (int?)p.Id).FirstOrDefaultAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The printer's HostName is exposed as ExternalId, with an empty string when it is missing.
    /// </summary>
    private static LegacyImportPrinter ToLegacyPrinter(Printer printer) => new()
    {
        Id = printer.Id,
        Name = printer.Name,
        ExternalId = printer.HostName ?? string.Empty,
        PrinterType = printer.PrinterType,
    };

    /// <summary>
    /// Nulls become empty strings, except CustomField5, which is passed through as is.
    /// </summary>
    private static LegacyPrintJob ToLegacyPrintJob(PrintMessage message) => new()
    {
        Id = message.Id,
        PrintStatus = message.PrintStatus,
        DocumentName = message.DocumentName ?? string.Empty,
        DocumentData = message.DocumentData ?? string.Empty,
        PrintQueue = message.Queue,
        DocumentType = message.DocumentType,
        DefaultPrinter = message.DefaultPrinter,
        ReferenceNumber = message.ReferenceNumber ?? string.Empty,
        Printer = message.Printer?.Name ?? string.Empty,
        PaperSize = message.PaperSize,
        eCommerceStore = message.eCommerceStore ?? string.Empty,
        CreateDateTime = message.CreateDateTime,
        PrintedDateTime = message.PrintedDateTime,
        CustomField1 = message.CustomField1 ?? string.Empty,
        CustomField2 = message.CustomField2 ?? string.Empty,
        CustomField3 = message.CustomField3 ?? string.Empty,
        CustomField4 = message.CustomField4 ?? string.Empty,
        CustomField5 = message.CustomField5,
        TrackingNumber = message.TrackingNumber ?? string.Empty,
    };
}
