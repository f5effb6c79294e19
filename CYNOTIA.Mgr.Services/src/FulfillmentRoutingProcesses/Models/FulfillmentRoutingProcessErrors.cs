/*
 * Holds the fixed ErrorOr errors that the routing process service returns, each with a stable code
 * and message. Its properties build a new Error on each read. The Error kind used (Validation,
 * NotFound or Conflict) classifies the failure for callers.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutingProcesses.Models;

public static class FulfillmentRoutingProcessErrors
{
    public static Error NotFound => Error.NotFound(
        code: "FulfillmentRoutingProcess.NotFound",
        description: "Could not find fulfillment routing process.");

    /// <summary>
    /// Returned by update for a missing or empty id and by delete for an empty id.
    /// </summary>
    public static Error IdRequired => Error.Validation(
        code: "FulfillmentRoutingProcess.IdRequired",
        description: "Fulfillment routing process id is required for this operation.");

    public static Error UpdatedByRequired => Error.Validation(
        code: "FulfillmentRoutingProcess.UpdatedByRequired",
        description: "Updated by can't be blank.");

    public static Error NameRequired => Error.Validation(
        code: "FulfillmentRoutingProcess.NameRequired",
        description: "Name can't be blank.");

    /// <summary>
    /// Returned as a Conflict rather than a Validation error, and the message echoes the name as
    /// submitted.
    /// </summary>
    public static Error DuplicateName(string name) => Error.Conflict(
        code: "FulfillmentRoutingProcess.DuplicateName",
        description: $"A fulfillment routing process already exists with the name '{name}'.");

    public static Error InvalidFillRate => Error.Validation(
        code: "FulfillmentRoutingProcess.InvalidFillRate",
        description: "Minimum facility fill rate must be between 0.0 and 1.0.");

    /// <summary>
    /// This error and the three NotFound errors after it concern records the request refers to, not
    /// the process itself.
    /// </summary>
    public static Error FacilitySelectionStrategyNotFound => Error.NotFound(
        code: "FulfillmentRoutingProcess.FacilitySelectionStrategyNotFound",
        description: "Could not find the specified facility selection strategy.");

    public static Error ShortReroutingProcessNotFound => Error.NotFound(
        code: "FulfillmentRoutingProcess.ShortReroutingProcessNotFound",
        description: "Could not find the specified short rerouting process.");

    public static Error ConsolidationFacilityNotFound => Error.NotFound(
        code: "FulfillmentRoutingProcess.ConsolidationFacilityNotFound",
        description: "Could not find the specified consolidation facility.");

    /// <summary>
    /// The message does not say which facility ids were missing, because validation only compares
    /// counts.
    /// </summary>
    public static Error FacilityPrioritiesNotFound => Error.NotFound(
        code: "FulfillmentRoutingProcess.FacilityPrioritiesNotFound",
        description: "One or more facilities referenced by facility priorities could not be found.");

    /// <summary>
    /// Raised when the same facility id appears more than once, whatever the priority numbers.
    /// </summary>
    public static Error DuplicateFacilityPriority => Error.Validation(
        code: "FulfillmentRoutingProcess.DuplicateFacilityPriority",
        description: "Each facility can only appear once in the facility priorities list.");

    /// <summary>
    /// Both usage errors are Conflicts raised only by delete, and order processes are checked
    /// first.
    /// </summary>
    public static Error InUseByOrderProcesses => Error.Conflict(
        code: "FulfillmentRoutingProcess.InUseByOrderProcesses",
        description: "Fulfillment routing process is in use by one or more order processes and can't be deleted.");

    public static Error InUseByRoutingPlans => Error.Conflict(
        code: "FulfillmentRoutingProcess.InUseByRoutingPlans",
        description: "Fulfillment routing process has historical routing plans and can't be deleted.");
}
