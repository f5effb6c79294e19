/*
 * Keeps a legacy print message's linked print job and document in step with the message, and
 * deletes the linked job when the message is deleted. On change, station and purpose ids are
 * resolved from the message's text fields, the inline document data is uploaded, the translator
 * applies it all, the context is saved, and the replaced blob is then removed.
 */
using Microsoft.EntityFrameworkCore;
using Mediator;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Documents;
using CYNOTIA.Mgr.Services.PrintJobs;
using CYNOTIA.Mgr.Services.ZZZLegacy.Coordinators.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Helpers;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Coordinators;

public sealed class OldPrintingCoordinator
   : INotificationHandler<PrintMessageChangedEvent>, INotificationHandler<PrintMessageDeletedEvent>
{
   private readonly ManagerContext _db;
   private readonly IPrintJobService _printJobService;
   private readonly IDocumentService _documentService;
   private readonly IDocumentBlobStore _blobStore;

   public OldPrintingCoordinator(
      ManagerContext db,
      IPrintJobService printJobService,
      IDocumentService documentService,
      IDocumentBlobStore blobStore)
   {
      _db = db;
      _printJobService = printJobService;
      _documentService = documentService;
      _blobStore = blobStore;
   }

   public async ValueTask Handle(PrintMessageChangedEvent evt, CancellationToken cancellationToken)
   {
      PrintMessage? message = await _db.PrintMessages
         .Include(pm => pm.SourcePrintJob)
            .ThenInclude(pj => pj.Document)
         .FirstOrDefaultAsync(pm => pm.Id == evt.PrintMessageId, cancellationToken)
         .ConfigureAwait(false);

      // Only messages linked to a job with a loaded document are synced; otherwise nothing is
      // saved and no job is created.
      if (message == null || message.SourcePrintJobId == null || message.SourcePrintJob == null || message.SourcePrintJob.Document == null)
         return;

      Guid? resolvedStationId = await ResolvePrintStationIdAsync(message.Queue, cancellationToken).ConfigureAwait(false);

      string? purposeName = LegacyPrintMessagePrintJobTranslator.MapDefaultPrinterToPurposeName(message.DefaultPrinter);
      Guid? resolvedPurposeId = await ResolvePrinterPurposeIdAsync(purposeName, cancellationToken).ConfigureAwait(false);

      // The old URL is captured before the translator runs so it can be compared with the URL left
      // on the document after saving.
      string? previousDataUrl = message.SourcePrintJob.Document.DataUrl;
      string? resolvedDataUrl = await UploadDocumentDataIfChangedAsync(
         message.SourcePrintJob.Document.Id, message.DocumentType, message.DocumentData, cancellationToken)
         .ConfigureAwait(false);

      LegacyPrintMessagePrintJobTranslator.ApplyToPrintJob(
         message, message.SourcePrintJob, message.SourcePrintJob.Document,
         resolvedStationId, resolvedPurposeId, resolvedDataUrl);

      DateTime now = DateTime.UtcNow;
      message.SourcePrintJob.UpdatedDateTime = now;
      message.SourcePrintJob.Document.UpdatedDateTime = now;

      await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

      // The previous blob is deleted only after the save succeeds, and only when a new upload
      // happened and the stored URL actually changed, so a failed save never leaves the document
      // pointing at a removed blob.
      if (resolvedDataUrl != null && !string.Equals(previousDataUrl, message.SourcePrintJob.Document.DataUrl, StringComparison.Ordinal))
      {
         await _documentService.DeleteOrphanedBlobsAsync([previousDataUrl!], cancellationToken).ConfigureAwait(false);
      }
   }

   public async ValueTask Handle(PrintMessageDeletedEvent evt, CancellationToken cancellationToken)
   {
      // Messages without a linked job have nothing to delete on the new side.
      if (evt.SourcePrintJobId == null)
         return;

      await _printJobService.DeleteAsync([evt.SourcePrintJobId.Value], cancellationToken).ConfigureAwait(false);
   }

   private async Task<Guid?> ResolvePrintStationIdAsync(string? stationName, CancellationToken cancellationToken)
   {
      // Blank or whitespace names give null; others are trimmed before an exact match, so a queue
      // of ' North ' finds a station named 'North'. No match also gives null through the nullable
      // projection.
      if (string.IsNullOrWhiteSpace(stationName))
         return null;

      string trimmed = stationName.Trim();
      return await _db.PrintStationsNew
         .Where(ps => ps.Name == trimmed)
         .Select(ps => (Guid?)ps.Id)
         .FirstOrDefaultAsync(cancellationToken)
         .ConfigureAwait(false);
   }

   private async Task<Guid?> ResolvePrinterPurposeIdAsync(string? purposeName, CancellationToken cancellationToken)
   {
      // Unlike the station lookup, the purpose name is matched untrimmed; a null or blank name, or
      // no match, gives null.
      if (string.IsNullOrWhiteSpace(purposeName))
         return null;

      return await _db.PrinterPurposes
         .Where(pp => pp.Name == purposeName)
         .Select(pp => (Guid?)pp.Id)
         .FirstOrDefaultAsync(cancellationToken)
         .ConfigureAwait(false);
   }

   private async Task<string?> UploadDocumentDataIfChangedAsync(
      Guid documentId, DocumentType legacyDocumentType, string? legacyDocumentData, CancellationToken cancellationToken)
   {
      cancellationToken.ThrowIfCancellationRequested();

      // Data is uploaded whenever it is non-empty; null or empty returns null, which the caller
      // treats as no upload. Text that is not valid Base64, such as 'Hello!', is stored as its raw
      // UTF-8 bytes (6 bytes) instead.
      if (string.IsNullOrEmpty(legacyDocumentData))
         return null;

      byte[] bytes;
      try
      {
         bytes = Convert.FromBase64String(legacyDocumentData);
      }
      catch (FormatException)
      {
         bytes = System.Text.Encoding.UTF8.GetBytes(legacyDocumentData);
      }

      string newDocumentType = LegacyPrintMessagePrintJobTranslator.MapDocumentType(legacyDocumentType);
      string extension = LegacyPrintMessagePrintJobTranslator.GetFileExtension(newDocumentType);

      return await _blobStore.UploadAsync(documentId, bytes, extension).ConfigureAwait(false);
   }
}
