namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking;

/// <summary>
/// Pure label-selection rules reused by consumers of the tracker.
/// No logging, no database access.
/// </summary>
internal static class TrackerVocabulary
{
    /// <summary>
    /// The past-tense label for a user's work: a user who verified more than
    /// they packed is labelled Verified, otherwise Packed.
    /// </summary>
    internal static string DoneVerbForPacking(int packingCompleteCount, int verifyCompleteCount)
        => verifyCompleteCount > packingCompleteCount ? "Verified" : "Packed";
}
