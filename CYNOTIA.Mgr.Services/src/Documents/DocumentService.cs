/*
 * Keeps document records whose content lives in a blob store, referenced by the URL in DataUrl.
 * The create, update and create-and-print paths first run ValidateAsync. It checks the fields and
 * any owner, decodes the base64 data and matches it against the declared format. The row is then
 * saved, the bytes are uploaded under the document's Id, and the returned URL is written back.
 * Updates that replace data, and deletes, save first and then pass the old URLs to
 * DeleteOrphanedBlobsAsync, which removes a blob only when no document still references it.
 * CreateAndQueuePrintAsync also adds a PrintJob in the same transaction and publishes
 * PrintJobChangedEvent through the mediator once it has committed.
 */
using System.Text;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PrintJobs;
using CYNOTIA.Mgr.Services.Documents.Models;

namespace CYNOTIA.Mgr.Services.Documents
{
    /// <summary>
    /// Default implementation of IDocumentService. Inline data arrives as base64; its bytes must
    /// match the declared format (PDF, PNG and JPEG by their headers, the text formats as UTF-8) and
    /// go to the blob store, whose URL the document keeps in DataUrl. A blob that no document
    /// references any more is removed after the save that dropped it.
    /// </summary>
    public class DocumentService : IDocumentService
    {
        /// <summary>
        /// The leading bytes MatchesFormat requires for Pdf, Png and Jpg data. Data shorter than
        /// its header never matches.
        /// </summary>
        private static readonly byte[] _pdfHeader = "%PDF-"u8.ToArray();
        private static readonly byte[] _pngHeader = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];
        private static readonly byte[] _jpgHeader = [0xFF, 0xD8, 0xFF];

        private readonly ManagerContext _db;
        private readonly IDocumentBlobStore _blobStore;
        private readonly IPublisher _publisher;

        public DocumentService(ManagerContext db, IDocumentBlobStore blobStore, IPublisher publisher)
        {
            _db = db;
            _blobStore = blobStore;
            _publisher = publisher;
        }

        public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateDocument data, string createdBy)
        {
            // Validation runs before anything is written, and its value carries the decoded bytes,
            // or null when no data was sent.
            var validation = await ValidateAsync(data).ConfigureAwait(false);
            if (validation.IsError)
            {
                return validation.Errors;
            }

            var document = NewDocument(data, createdBy);

            _db.Documents.Add(document);
            // The row is saved before the upload, so the blob is written under the Id the document
            // was stored with. If the upload throws, the row stays with an empty DataUrl.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // When no data was sent, nothing is uploaded and DataUrl stays empty.
            if (validation.Value is { } bytes)
            {
                document.DataUrl = await _blobStore.UploadAsync(document.Id, bytes, FileExtension(data.DataFormat)).ConfigureAwait(false);
                document.DataModifiedUtc = DateTime.UtcNow;
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }

            return document.Id;
        }

        /// <summary>
        /// Every field is overwritten; DataUrl changes only when new data is sent, and the old blob
        /// is then removed after the save.
        /// </summary>
        public async Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateDocument data, string updatedBy)
        {
            // The request is validated before the lookup, so an invalid request reports its
            // validation error even when the Id matches no document.
            var validation = await ValidateAsync(data).ConfigureAwait(false);
            if (validation.IsError)
            {
                return validation.Errors;
            }

            var document = await _db.Documents
                .FirstOrDefaultAsync(d => d.Id == data.Id)
                .ConfigureAwait(false);

            if (document == null)
            {
                return DocumentErrors.NotFound;
            }

            // A full overwrite: a null Description, RefNumber or custom field in the request
            // clears the stored value.
            document.Kind = data.Kind;
            document.Name = data.Name;
            document.Description = data.Description;
            document.RefNumber = data.RefNumber;
            document.DataFormat = data.DataFormat;
            document.Width = data.Width;
            document.Height = data.Height;
            document.CustomField1 = data.CustomField1;
            document.CustomField2 = data.CustomField2;
            document.CustomField3 = data.CustomField3;
            document.CustomField4 = data.CustomField4;
            document.CustomField5 = data.CustomField5;
            document.OrderFulfillmentId = data.OrderFulfillmentId;
            document.ShippingPackageId = data.ShippingPackageId;
            document.UpdatedBy = updatedBy;
            document.UpdatedDateTime = DateTime.UtcNow;

            string? previousDataUrl = null;

            // The new blob is uploaded before the save. The old URL is kept aside and is only
            // considered for removal once the save has succeeded.
            if (validation.Value is { } bytes)
            {
                previousDataUrl = document.DataUrl;
                document.DataUrl = await _blobStore.UploadAsync(document.Id, bytes, FileExtension(data.DataFormat)).ConfigureAwait(false);
                document.DataModifiedUtc = DateTime.UtcNow;
            }

            await _db.SaveChangesAsync().ConfigureAwait(false);

            if (!string.IsNullOrEmpty(previousDataUrl))
            {
                // Goes through the reference check rather than deleting outright, so a blob that
                // another document also points at survives.
                await DeleteOrphanedBlobsAsync([previousDataUrl]).ConfigureAwait(false);
            }

            return Result.Success;
        }

        /// <summary>
        /// The provided fields are checked as they would stand after the patch (name, sizes, one
        /// owner that exists), then applied through DocumentPatchConfiguration; Data is not
        /// patchable.
        /// </summary>
        public async Task<ErrorOr<Success>> PatchAsync(
            Guid documentId,
            AddOrUpdateDocument data,
            HashSet<string> providedFields,
            string updatedBy)
        {
            if (data == null)
            {
                return DocumentErrors.DataNull;
            }

            if (providedFields.Count == 0)
            {
                return Error.Validation("General.Validation", "At least one property must be provided to apply patch operation.");
            }

            var document = await _db.Documents
                .FirstOrDefaultAsync(d => d.Id == documentId)
                .ConfigureAwait(false);

            if (document == null)
            {
                return DocumentErrors.NotFound;
            }

            // Builds the state the document would have after the patch: provided fields take the
            // request's value, the rest keep the stored one. For example, a document owned by
            // shipping package 5, patched with only OrderFulfillmentId 3, ends with both owners
            // set and fails OwnerRequired. Moving a document to a new owner therefore needs both
            // owner fields provided. Data is not carried over, so no base64 or format check
            // applies.
            bool Provided(string field) => providedFields.Contains(field);

            var after = new AddOrUpdateDocument
            {
                Name = Provided(nameof(data.Name)) ? data.Name : document.Name,
                Width = Provided(nameof(data.Width)) ? data.Width : document.Width,
                Height = Provided(nameof(data.Height)) ? data.Height : document.Height,
                OrderFulfillmentId = Provided(nameof(data.OrderFulfillmentId)) ? data.OrderFulfillmentId : document.OrderFulfillmentId,
                ShippingPackageId = Provided(nameof(data.ShippingPackageId)) ? data.ShippingPackageId : document.ShippingPackageId,
            };

            var fieldsError = await ValidateFieldsAsync(after).ConfigureAwait(false);
            if (fieldsError is { } error)
            {
                return error;
            }

            // A true value means the stamp and the save below run. False leaves the row as it was
            // and still reports success.
            var patchResult = PatchApplier.Apply(data, document, providedFields);

            if (patchResult.IsError)
            {
                return patchResult.Errors;
            }

            if (patchResult.Value)
            {
                document.UpdatedBy = updatedBy;
                document.UpdatedDateTime = DateTime.UtcNow;
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }

            return Result.Success;
        }

        public async Task<ErrorOr<Success>> DeleteAsync(Guid documentId)
        {
            var document = await _db.Documents
                .FirstOrDefaultAsync(d => d.Id == documentId)
                .ConfigureAwait(false);

            if (document == null)
            {
                return DocumentErrors.NotFound;
            }

            // The URL is captured before the removal, because the orphan check must run after the
            // save has dropped the row.
            string dataUrl = document.DataUrl;

            _db.Documents.Remove(document);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            await DeleteOrphanedBlobsAsync([dataUrl]).ConfigureAwait(false);

            return Result.Success;
        }

        /// <summary>
        /// Ids that match no document are ignored, and an empty list succeeds without a query.
        /// </summary>
        public async Task<ErrorOr<Success>> DeleteAsync(IReadOnlyList<Guid> documentIds, CancellationToken cancellationToken = default)
        {
            if (documentIds == null)
            {
                return DocumentErrors.IdsNull;
            }

            if (documentIds.Count == 0)
            {
                return Result.Success;
            }

            // Ids that match no document simply yield fewer rows.
            var documents = await _db.Documents
                .Where(d => documentIds.Contains(d.Id))
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Duplicate or empty URLs are filtered out in DeleteOrphanedBlobsAsync.
            var dataUrls = documents.Select(d => d.DataUrl).ToList();

            _db.Documents.RemoveRange(documents);
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            await DeleteOrphanedBlobsAsync(dataUrls, cancellationToken).ConfigureAwait(false);

            return Result.Success;
        }

        /// <summary>
        /// The document row and its print job are saved in one transaction, with the blob uploaded
        /// in between. If the print job can't be saved, the transaction is rolled back, the blob is
        /// deleted best-effort and the failure is rethrown. PrintJobChangedEvent follows the commit.
        /// The job starts Paused when <paramref name="config"/> says so, Ready otherwise.
        /// </summary>
        public async Task<ErrorOr<CreateAndQueuePrintResult>> CreateAndQueuePrintAsync(
            AddOrUpdateDocument documentData,
            AddPrintRequest printRequest,
            QueuePrintConfig config,
            string createdBy)
        {
            var validation = await ValidateAsync(documentData).ConfigureAwait(false);
            if (validation.IsError)
            {
                return validation.Errors;
            }

            // This path requires data; a request without it fails here, before any write.
            if (validation.Value is not { } bytes)
            {
                return DocumentErrors.DataNull;
            }

            // A null print request gives a job whose request fields all take AddPrintRequest's
            // defaults.
            printRequest ??= new AddPrintRequest();

            var document = NewDocument(documentData, createdBy);
            string? uploadedDataUrl = null;
            PrintJob printJob;

            await using (var transaction = await _db.Database.BeginTransactionAsync().ConfigureAwait(false))
            {
                // The first save inside the transaction stores the document row, so the print job
                // can reference document.Id.
                _db.Documents.Add(document);
                await _db.SaveChangesAsync().ConfigureAwait(false);

                // The upload happens inside the transaction but outside the try below. If it
                // throws, the transaction is disposed without a commit and the document insert is
                // rolled back.
                uploadedDataUrl = await _blobStore.UploadAsync(document.Id, bytes, FileExtension(documentData.DataFormat)).ConfigureAwait(false);
                document.DataUrl = uploadedDataUrl;
                document.DataModifiedUtc = DateTime.UtcNow;

                printJob = new PrintJob
                {
                    DocumentId = document.Id,
                    Status = config?.Paused == true ? PrintJobStatus.Paused : PrintJobStatus.Ready,
                    PrintPurposeId = printRequest.PrintPurposeId,
                    AssignedPrintStationId = printRequest.AssignedPrintStationId,
                    PrintBatchId = printRequest.PrintBatchId,
                    Sequence = printRequest.Sequence,
                    UpdatedBy = createdBy,
                };

                try
                {
                    _db.PrintJobs.Add(printJob);
                    // This save writes the print job together with the document's new DataUrl and
                    // DataModifiedUtc, since the document entity is still tracked.
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                    await transaction.CommitAsync().ConfigureAwait(false);
                }
                catch
                {
                    await transaction.RollbackAsync().ConfigureAwait(false);
                    // Detaching both entities stops a later SaveChangesAsync on this context from
                    // sending the rolled-back insert and update again.
                    _db.Entry(printJob).State = EntityState.Detached;
                    _db.Entry(document).State = EntityState.Detached;

                    try
                    {
                        await _blobStore.DeleteAsync(uploadedDataUrl).ConfigureAwait(false);
                    }
                    catch
                    {
                        // Best effort: the orphan blob stays, and the save failure is what the
                        // caller hears of.
                    }

                    // A bare throw keeps the original exception and stack trace.
                    throw;
                }
            }

            // Published after the transaction block has committed, so handlers only hear of a job
            // that is stored.
            await _publisher.Publish(new PrintJobChangedEvent(printJob.Id)).ConfigureAwait(false);

            return new CreateAndQueuePrintResult(document.Id, printJob.Id);
        }

        public async Task DeleteOrphanedBlobsAsync(
            IReadOnlyList<string> potentiallyOrphanedDataUrls,
            CancellationToken cancellationToken = default)
        {
            // Blank and duplicate URLs are skipped. Each remaining URL costs one query, and
            // cancellation is checked before each one. The check reads saved state, so callers
            // must save the change that dropped a reference before calling this.
            foreach (string dataUrl in potentiallyOrphanedDataUrls.Where(u => !string.IsNullOrWhiteSpace(u)).Distinct())
            {
                cancellationToken.ThrowIfCancellationRequested();

                bool stillReferenced = await _db.Documents
                    .AnyAsync(d => d.DataUrl == dataUrl, cancellationToken)
                    .ConfigureAwait(false);

                if (!stillReferenced)
                {
                    await _blobStore.DeleteAsync(dataUrl).ConfigureAwait(false);
                }
            }
        }

        private static Document NewDocument(AddOrUpdateDocument data, string createdBy)
        {
            // DataUrl starts empty and is filled in only after an upload.
            var document = new Document
            {
                Kind = data.Kind,
                Name = data.Name,
                Description = data.Description,
                RefNumber = data.RefNumber,
                DataFormat = data.DataFormat,
                DataUrl = string.Empty,
                DataModifiedUtc = DateTime.UtcNow,
                Width = data.Width,
                Height = data.Height,
                CustomField1 = data.CustomField1,
                CustomField2 = data.CustomField2,
                CustomField3 = data.CustomField3,
                CustomField4 = data.CustomField4,
                CustomField5 = data.CustomField5,
                OrderFulfillmentId = data.OrderFulfillmentId,
                ShippingPackageId = data.ShippingPackageId,
                UpdatedBy = createdBy,
            };

            // An empty Guid in the request leaves the Id for the entity framework or database to
            // generate; any other value is used as the document's Id.
            if (data.Id != Guid.Empty)
            {
                document.Id = data.Id;
            }

            return document;
        }

        /// <summary>
        /// Checks the request and decodes its data; the value is the bytes, or null when no data
        /// was sent.
        /// </summary>
        private async Task<ErrorOr<byte[]?>> ValidateAsync(AddOrUpdateDocument data)
        {
            // The checks run in this order: null request, fields, absent data (a success with no
            // bytes), base64 decoding, empty bytes, then format. For example, Data "" decodes to
            // zero bytes and returns DataEmpty, while "abc" is not valid base64 and returns
            // InvalidBase64.
            if (data == null)
            {
                return DocumentErrors.DataNull;
            }

            var fieldsError = await ValidateFieldsAsync(data).ConfigureAwait(false);
            if (fieldsError is { } error)
            {
                return error;
            }

            if (data.Data == null)
            {
                // The cast lets the null become a successful result whose value is null.
                return (byte[]?)null;
            }

            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(data.Data);
            }
            catch (FormatException)
            {
                return DocumentErrors.InvalidBase64;
            }

            if (bytes.Length == 0)
            {
                return DocumentErrors.DataEmpty;
            }

            if (!MatchesFormat(bytes, data.DataFormat))
            {
                return DocumentErrors.DataFormatMismatch(data.DataFormat);
            }

            return bytes;
        }

        private async Task<Error?> ValidateFieldsAsync(AddOrUpdateDocument data)
        {
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                return DocumentErrors.NameRequired;
            }

            // A null size passes; only a value of zero or below is rejected. A Width of null is
            // accepted, a Width of 0 is not.
            if (data.Width is <= 0)
            {
                return DocumentErrors.InvalidWidth;
            }

            if (data.Height is <= 0)
            {
                return DocumentErrors.InvalidHeight;
            }

            // Exactly one owner is required: both set or both null fail with the same error.
            if (data.OrderFulfillmentId.HasValue == data.ShippingPackageId.HasValue)
            {
                return DocumentErrors.OwnerRequired;
            }

            // Each owner that is set must exist as a row. At most one of these queries runs,
            // because the check above allows only one owner.
            if (data.OrderFulfillmentId is { } orderFulfillmentId
                && !await _db.OrderFulfillments.AnyAsync(of => of.Id == orderFulfillmentId).ConfigureAwait(false))
            {
                return DocumentErrors.OrderFulfillmentNotFound(orderFulfillmentId);
            }

            if (data.ShippingPackageId is { } shippingPackageId
                && !await _db.ShippingPackages.AnyAsync(sp => sp.Id == shippingPackageId).ConfigureAwait(false))
            {
                return DocumentErrors.ShippingPackageNotFound(shippingPackageId);
            }

            return null;
        }

        private static bool MatchesFormat(byte[] bytes, PrintJobDocumentFileFormat format)
        {
            switch (format)
            {
                case PrintJobDocumentFileFormat.Pdf:
                    return bytes.AsSpan().StartsWith(_pdfHeader);
                case PrintJobDocumentFileFormat.Png:
                    return bytes.AsSpan().StartsWith(_pngHeader);
                case PrintJobDocumentFileFormat.Jpg:
                    return bytes.AsSpan().StartsWith(_jpgHeader);
                default:
                    // Every other format, including Html and MD, is accepted when the bytes decode
                    // as UTF-8. The second constructor argument makes an invalid byte sequence
                    // throw, which is caught and turned into false.
                    try
                    {
                        new UTF8Encoding(false, true).GetString(bytes);
                        return true;
                    }
                    catch (DecoderFallbackException)
                    {
                        return false;
                    }
            }
        }

        private static string FileExtension(PrintJobDocumentFileFormat format)
        {
            // Formats not listed here get "txt". The extension only names the file the blob store
            // writes.
            return format switch
            {
                PrintJobDocumentFileFormat.Html => "html",
                PrintJobDocumentFileFormat.Pdf => "pdf",
                PrintJobDocumentFileFormat.Png => "png",
                PrintJobDocumentFileFormat.Jpg => "jpg",
                PrintJobDocumentFileFormat.MD => "md",
                _ => "txt",
            };
        }
    }
}
