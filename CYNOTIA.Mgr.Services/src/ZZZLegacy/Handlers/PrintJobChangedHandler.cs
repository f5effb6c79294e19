/*
 * Mirrors a changed print job onto its linked legacy print message, creating the message when none
 * exists. The handler loads the job with its document, turns the station and purpose ids back into
 * names, finds a legacy printer id through the station's printer assignments, downloads the stored
 * file as Base64, and lets the translator copy everything onto the message before a single save.
 * Jobs that are missing or have no document are skipped.
 */
using Microsoft.EntityFrameworkCore;
using Mediator;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst.Events.PrintJobs;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.ZZZLegacy.Helpers;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Handlers;

public sealed class PrintJobChangedHandler : INotificationHandler<PrintJobChangedEvent>
{
   private readonly ManagerContext _db;
   private readonly IDocumentBlobStore _blobStore;

   public PrintJobChangedHandler(ManagerContext db, IDocumentBlobStore blobStore)
   {
      _db = db;
      _blobStore = blobStore;
   }

   public async ValueTask Handle(PrintJobChangedEvent evt, CancellationToken cancellationToken)
   {
      PrintJob? printJob = await _db.PrintJobs
         .Include(pj => pj.Document)
         .FirstOrDefaultAsync(pj => pj.Id == evt.PrintJobId, cancellationToken)
         .ConfigureAwait(false);

      if (printJob == null)
         return;

      if (printJob.Document == null)
         return;

      string? assignedStationName = await ResolvePrintStationNameAsync(printJob.AssignedPrintStationId, cancellationToken).ConfigureAwait(false);
      string? purposeName = await ResolvePrinterPurposeNameAsync(printJob.PrintPurposeId, cancellationToken).ConfigureAwait(false);
      int? resolvedPrinterId = await ResolveLegacyPrinterIdAsync(printJob.AssignedPrintStationId, purposeName, cancellationToken).ConfigureAwait(false);

      // The existing message is looked up before the download so its current data can serve as the
      // fallback when the download fails.
      PrintMessage? printMessage = await _db.PrintMessages
         .FirstOrDefaultAsync(pm => pm.SourcePrintJobId == printJob.Id, cancellationToken)
         .ConfigureAwait(false);
      // Legacy messages hold document data inline as Base64, so the stored file is downloaded and
      // encoded here; a failed download keeps the data the message already holds.
      string? resolvedDocumentData = await DownloadDocumentDataAsync(printJob.Document.DataUrl, printMessage?.DocumentData).ConfigureAwait(false);

      if (printMessage == null)
      {
         // A new message gets only its job link here; the translator fills in the rest before it
         // is added for insertion.
         printMessage = new PrintMessage
         {
            SourcePrintJobId = printJob.Id
         };

         LegacyPrintMessagePrintJobTranslator.ApplyToPrintMessage(printJob, printJob.Document, printMessage, assignedStationName, purposeName, resolvedPrinterId, resolvedDocumentData);

         _db.PrintMessages.Add(printMessage);
      }
      else
      {
         LegacyPrintMessagePrintJobTranslator.ApplyToPrintMessage(printJob, printJob.Document, printMessage, assignedStationName, purposeName, resolvedPrinterId, resolvedDocumentData);
      }

      await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
   }

   private async Task<string?> ResolvePrintStationNameAsync(Guid? printStationId, CancellationToken cancellationToken)
   {
      // A null id or a station that no longer exists gives null.
      if (printStationId == null)
         return null;

      return await _db.PrintStationsNew
         .Where(ps => ps.Id == printStationId.Value)
         .Select(ps => ps.Name)
         .FirstOrDefaultAsync(cancellationToken)
         .ConfigureAwait(false);
   }

   private async Task<string?> ResolvePrinterPurposeNameAsync(Guid? printPurposeId, CancellationToken cancellationToken)
   {
      if (printPurposeId == null)
         return null;

      return await _db.PrinterPurposes
         .Where(pp => pp.Id == printPurposeId.Value)
         .Select(pp => pp.Name)
         .FirstOrDefaultAsync(cancellationToken)
         .ConfigureAwait(false);
   }

   private async Task<int?> ResolveLegacyPrinterIdAsync(Guid? printStationId, string? purposeName, CancellationToken cancellationToken)
   {
      // Both a station and a purpose name are needed to pick a printer.
      if (printStationId == null || string.IsNullOrEmpty(purposeName))
         return null;

      // The assignment's printer name is the only link to the legacy Printers set: a station whose
      // assigned printer has purpose 'Labels' and name 'LBL1' yields the id of the Printers row
      // named 'LBL1', or null if none exists. Only the first matching assignment is used.
      string? newPrinterName = await _db.Set<PrinterToStationAssignment>()
         .Where(a => a.PrintStationId == printStationId.Value && a.Printer != null && a.Printer.PrinterPurpose.Name == purposeName)
         .Select(a => a.Printer!.Name)
         .FirstOrDefaultAsync(cancellationToken)
         .ConfigureAwait(false);

      if (string.IsNullOrEmpty(newPrinterName))
         return null;

      return await _db.Printers
         .Where(p => p.Name == newPrinterName)
         .Select(p => (int?)p.Id)
         .FirstOrDefaultAsync(cancellationToken)
         .ConfigureAwait(false);
   }

   private async Task<string?> DownloadDocumentDataAsync(string? dataUrl, string? heldData)
   {
      // No URL gives null. Any download exception returns the held data, which is null for a
      // message being created; a null download result also gives null.
      if (string.IsNullOrEmpty(dataUrl))
         return null;

      byte[]? bytes;
      try
      {
         bytes = await _blobStore.DownloadAsync(dataUrl).ConfigureAwait(false);
      }
      catch
      {
         return heldData;
      }

      return bytes == null ? null : Convert.ToBase64String(bytes);
   }
}
