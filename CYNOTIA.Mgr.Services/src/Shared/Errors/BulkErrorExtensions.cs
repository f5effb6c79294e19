/*
 * Reads the batch row index and field name stored under the BulkErrorMetadata keys from an error's
 * metadata, yielding null when the metadata, the key or the expected type is missing.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.Shared.Errors;

public static class BulkErrorExtensions
{
    public static int? GetBatchIndex(this Error error) =>
        error.Metadata is not null &&
        error.Metadata.TryGetValue(BulkErrorMetadata.BatchIndex, out var value) &&
        value is int index
            ? index
            : null;

    public static string? GetField(this Error error) =>
        error.Metadata is not null &&
        error.Metadata.TryGetValue(BulkErrorMetadata.Field, out var value)
            ? value as string
            : null;
}
