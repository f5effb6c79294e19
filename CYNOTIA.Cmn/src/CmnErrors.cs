using ErrorOr;

namespace CYNOTIA.Cmn;

/// <summary>
/// Errors shared across areas, under the "General." codes the services use.
/// </summary>
public static class CmnErrors
{
    /// <summary>
    /// NotFound("id", "consolidation", "…") reads "Could not find consolidation with id '…'."
    /// </summary>
    public static Error NotFound(string field, string entity, string value) => Error.NotFound(
        "General.NotFound",
        $"Could not find {entity} with {field} '{value}'.");
}
