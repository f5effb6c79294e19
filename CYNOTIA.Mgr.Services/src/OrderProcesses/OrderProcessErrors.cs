using ErrorOr;

namespace CYNOTIA.Mgr.Services.OrderProcesses;

/// <summary>
/// Error codes are prefixed "OrderProcess." so callers can match on Code.
/// </summary>
public static class OrderProcessErrors
{
    /// <summary>
    /// The order's process sets RequireFacilityForFulfillableConsolidation and no facility was given.
    /// </summary>
    public static Error FacilityIsRequiredForFulfillableConsolidation => Error.Validation(
        "OrderProcess.FacilityIsRequiredForFulfillableConsolidation",
        "The order process requires a facility for a fulfillable consolidation.");
}
