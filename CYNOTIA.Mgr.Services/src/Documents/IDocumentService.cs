using ErrorOr;
using CYNOTIA.Mgr.Services.Documents.Models;

namespace CYNOTIA.Mgr.Services.Documents
{
    /// <summary>
    /// Storage backend for <see cref="Mgr.Dom.Entities.Document"/>.<c>DataUrl</c> blobs. The interface
    /// is intentionally small — the service composes its operations and only ever calls these
    /// three primitives. Implementations choose a base directory and database provider; the records
    /// they handle are wire-compatible across backends, but a single deployment uses one backend
    /// for its lifetime.
    /// </summary>
    public interface IDocumentBlobStore
    {
        /// <summary>Persists <paramref name="data"/> and returns the <c>DataUrl</c>.</summary>
        Task<string> UploadAsync(Guid documentId, byte[] data, string? fileExtension);

        /// <summary>Loads bytes for the given <c>DataUrl</c>. Throws if the URL is unrecognized.</summary>
        Task<byte[]> DownloadAsync(string dataUrl);

        /// <summary>Removes the blob referenced by <paramref name="dataUrl"/>. No-op if absent.</summary>
        Task DeleteAsync(string dataUrl);
    }

    /// <summary>
    /// Document CRUD plus post-save blob cleanup. Creates accept optional inline bytes; patches act
    /// on a caller-supplied field set so unspecified properties (including <c>DataUrl</c>) are
    /// preserved. Legacy join rows (<c>Content_Document</c>, <c>Device_Document</c>,
    /// <c>DocumentPrintRequest</c>) are not maintained here; read-path consumers should resolve
    /// document attachment through <c>Mgr.Dom.Entities.DocumentBinding</c>.
    /// </summary>
    public interface IDocumentService
    {
        /// <summary>
        /// Creates may carry inline bytes. The blob is uploaded after the row is saved.
        /// </summary>
        Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateDocument data, string createdBy);
        /// <summary>
        /// Full update. Patch below keeps any fields not listed.
        /// </summary>
        Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateDocument data, string updatedBy);
        /// <summary>
        /// Only fields named in providedFields change. DataUrl and other unlisted properties are
        /// preserved.
        /// </summary>
        Task<ErrorOr<Success>> PatchAsync(
            Guid documentId,
            AddOrUpdateDocument data,
            HashSet<string> providedFields,
            string updatedBy);

        /// <summary>
        /// Blob cleanup follows the save; orphaned blobs are checked against the Documents table
        /// before removal.
        /// </summary>
        Task<ErrorOr<Success>> DeleteAsync(Guid documentId);
        /// <summary>
        /// Batch delete; this overload alone takes a cancellation token.
        /// </summary>
        Task<ErrorOr<Success>> DeleteAsync(IReadOnlyList<Guid> documentIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates the document and queues it for printing in a <strong>single transaction</strong>.
        /// The document row only becomes visible once both the blob and the binding have committed;
        /// a binding failure rolls back the document row, and <paramref name="config"/>.<c>BlobCompensator</c>
        /// is invoked best-effort to reverse the orphan blob left behind by the post-save upload.
        /// </summary>
        Task<ErrorOr<CreateAndQueuePrintResult>> CreateAndQueuePrintAsync(
            AddOrUpdateDocument documentData,
            AddPrintRequest printRequest,
            QueuePrintConfig config,
            string createdBy);

        /// <summary>
        /// Deletes blobs that are no longer referenced by any document. Each candidate <c>DataUrl</c>
        /// is verified against the <c>Documents</c> table before being removed, so rows that exist
        /// after a successful delete (legitimate "keep the blob" saves) are not affected.
        /// </summary>
        Task DeleteOrphanedBlobsAsync(
            IReadOnlyList<string> potentiallyOrphanedDataUrls,
            CancellationToken cancellationToken = default);
    }
}
