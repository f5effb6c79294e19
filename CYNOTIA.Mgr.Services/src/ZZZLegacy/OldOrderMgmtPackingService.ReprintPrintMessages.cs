/*
 * Resets selected print messages so they print again at the requesting device's print station,
 * then returns a summary of the messages that share a shipping record with them. It loads the
 * device's station with both printers and loads the messages by id. For each message it picks a
 * printer from the message's DefaultPrinter setting, sets the station's queue, marks it Pending
 * and clears its printed time. It saves after each message, then passes a ReprintMessage built
 * from the updated entity to the request's optional callback. The final query is untracked and
 * formats creation dates as month/day/year.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.Packing.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Legacy packing service.
/// Uses PrintStation and PrintMessage entities with sequential integer IDs.
/// </summary>
public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    /// <summary>
    /// Re-prints print messages by resetting their status and assigning proper printers.
    /// Returns all messages of the same shipping info formatted as NewPackingPrintMessage objects.
    /// </summary>
    public async Task<ErrorOr<List<PackingPrintMessage>>> ReprintPrintMessages(OldOrderMgmtReprintPrintMessagesData data)
    {
        // Get the print station assigned to this device
        PrintStation? printStation = await _db.Devices
            .Include(d => d.PrintStation)
                .ThenInclude(ps => ps!.Printer1)
            .Include(d => d.PrintStation)
                .ThenInclude(ps => ps!.Printer2)
            .Where(d => d.Id == data.DeviceId)
            .Select(d => d.PrintStation)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        // This is null both when no device has the id and when the device has no station assigned.
        if (printStation is null)
            return Error.NotFound("General.NotFound", "No print station assigned to device.");

        // Get messages to reprint
        List<PrintMessage> messagesToReprint = await _db.PrintMessages
            .Include(pm => pm.Printer)
            .Where(pm => data.PrintMessageIds.Contains(pm.Id))
            .ToListAsync()
            .ConfigureAwait(false);

        // Ids that match no message are ignored, so this error comes only when none match,
        // including an empty id list; it also guarantees that First() below has an element.
        if (!messagesToReprint.Any())
            return Error.NotFound("General.NotFound", "No messages found.");

        foreach (PrintMessage pm in messagesToReprint)
        {
            // With no default case, any other value keeps the printer the message already has.
            switch (pm.DefaultPrinter)
            {
                case DefaultPrinter.None:
                    Printer? docPrinter1 = printStation.Printer1;
                    Printer? docPrinter2 = printStation.Printer2;

                    // Find printers by type
                    Printer? printer1ByType = docPrinter1?.PrinterType == PrinterType.General ? docPrinter1 :
                        docPrinter2?.PrinterType == PrinterType.General ? docPrinter2 : null;
                    // Example: if Printer1 is ZPL and Printer2 is General, a PDF message gets
                    // Printer2 and any other document type gets Printer1.
                    Printer? printer2ByType = docPrinter1?.PrinterType == PrinterType.ZPL ? docPrinter1 :
                        docPrinter2?.PrinterType == PrinterType.ZPL ? docPrinter2 : null;

                    pm.Printer = pm.DocumentType == DocumentType.PDF ? printer1ByType : printer2ByType;
                    // If the station has no printer of the wanted type, Printer1 is used, then
                    // Printer2; the result is still null when the station has neither.
                    pm.Printer ??= docPrinter1 ?? docPrinter2;
                    break;
                case DefaultPrinter.Printer1:
                    // This assigns null if the station's slot is empty.
                    pm.Printer = printStation.Printer1;
                    break;
                case DefaultPrinter.Printer2:
                    pm.Printer = printStation.Printer2;
                    break;
            }

            pm.Queue = printStation.PrintQueue;
            pm.PrintStatus = PrintMessageStatus.Pending;
            pm.PrintedDateTime = null;
            // Saving inside the loop means messages already handled stay saved if a later save
            // throws.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // Built after the save, so it carries the new printer, queue and cleared printed time.
            ReprintMessage rptMsg = new()
            {
                ReferenceNumber = pm.ReferenceNumber ?? String.Empty,
                CreateDateTime = pm.CreateDateTime,
                CustomField1 = pm.CustomField1 ?? String.Empty,
                CustomField2 = pm.CustomField2 ?? String.Empty,
                CustomField3 = pm.CustomField3 ?? String.Empty,
                CustomField4 = pm.CustomField4 ?? String.Empty,
                CustomField5 = pm.CustomField5,
                eCommerceStore = pm.eCommerceStore ?? String.Empty,
                DocumentType = pm.DocumentType,
                DocumentName = pm.DocumentName ?? String.Empty,
                PrintedDateTime = pm.PrintedDateTime,
                PrintQueue = pm.Queue ?? String.Empty,
                Printer = pm.Printer?.Name ?? String.Empty,
                Id = pm.Id
            };
            // Invoked once per message, only when a callback was supplied.
            data.ReprintMessageAction?.Invoke(rptMsg);
        }

        // Return all messages with the same ShippingInfo
        return await _db.PrintMessages
            .AsNoTracking()
            .Where(pm => pm.ShippingInfoId == messagesToReprint.First().ShippingInfoId)
            .Select(pm => new PackingPrintMessage
            {
                Id = pm.Id,
                ReferenceNumber = pm.ReferenceNumber ?? String.Empty,
                DocumentName = pm.DocumentName ?? String.Empty,
                PrintStatus = pm.PrintStatus.ToString(),
                CreatedDateTime = pm.CreateDateTime.ToString("MM/dd/yyyy"),
            })
            .ToListAsync()
            .ConfigureAwait(false);
    }
}
