namespace CYNOTIA.Mgr.Dom.Entities.Enums;

/// <summary>
/// What happens when every alternate source is exhausted.
/// </summary>
public enum FulfillmentShortReroutingFallbackBehavior
{
    /// <summary>
    /// BackorderLine is zero, so an unset behavior backorders the line.
    /// </summary>
    BackorderLine,
    CancelLine,
    SplitAndPartialFulfill
}
