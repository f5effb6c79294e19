namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

/// <summary>
/// Text of a failed legacy result: its error descriptions (or codes, where a description is blank),
/// one after the other.
/// </summary>
[Obsolete]
public static class LegacyReasonFormat
{
    public static string ErrorReasonsToString(IEnumerable<LegacyOperationError> errors) =>
        "Failed : " + string.Join(", ", errors.Select(e => string.IsNullOrWhiteSpace(e.Description) ? e.Code : e.Description));
}
