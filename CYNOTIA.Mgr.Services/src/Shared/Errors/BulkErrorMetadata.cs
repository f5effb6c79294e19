using ErrorOr;

namespace CYNOTIA.Mgr.Services.Shared.Errors;

/// <summary>
/// Standard ErrorOr metadata keys used to attach per-batch context
/// (which row in the input list the error corresponds to, and optionally which field) without
/// introducing a bulk-specific error type.
/// </summary>
public static class BulkErrorMetadata
{
    public const string BatchIndex = "BatchIndex";
    public const string Field = "Field";

    /// <summary>
    /// This returns null when neither argument is given, so an error carries no metadata at all
    /// instead of an empty dictionary. Otherwise it holds only the keys that were supplied.
    /// </summary>
    public static Dictionary<string, object>? Build(int? batchIndex = null, string? field = null)
    {
        if (batchIndex is null && field is null)
        {
            return null;
        }

        // The capacity is 2 because at most two keys are ever added.
        var metadata = new Dictionary<string, object>(2);

        if (batchIndex is int index)
        {
            metadata[BatchIndex] = index;
        }

        if (field is not null)
        {
            metadata[Field] = field;
        }

        return metadata;
    }
}
