/*
 * Holds the error values returned by fulfillable consolidation operations, each with a stable code
 * prefixed "FulfillableConsolidation." and a readable message. The ErrorOr type separates the
 * cases. NotFound is for missing records, Validation for bad input, Conflict mostly for existing
 * state that blocks an action, and Failure for partial or unexpected outcomes. Parameterised
 * members put ids, statuses or numbers into the message.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

public static class FulfillableConsolidationErrors
{
    /// <summary>
    /// Expression-bodied properties build a fresh Error on every access rather than caching one
    /// instance.
    /// </summary>
    public static Error NotFound => Error.NotFound(
        "FulfillableConsolidation.NotFound",
        "Fulfillable consolidation not found.");

    public static Error OrderNotFound => Error.NotFound(
        "FulfillableConsolidation.OrderNotFound",
        "Parent order not found.");

    public static Error PickTicketNotFound => Error.NotFound(
        "FulfillableConsolidation.PickTicketNotFound",
        "Pick ticket not found.");

    public static Error PickTicketIdsRequired => Error.Validation(
        "FulfillableConsolidation.PickTicketIdsRequired",
        "At least one pick ticket must be supplied when creating a consolidation.");

    /// <summary>
    /// Example: pick ticket A on order X, when the first supplied ticket was on order Y, gives a
    /// message naming A, X and Y. The first argument is the offending ticket and the third is the
    /// order the others share.
    /// </summary>
    public static Error PickTicketOrderMismatch(Guid pickTicketId, Guid pickTicketOrderId, Guid firstPickTicketOrderId) => Error.Validation(
        "FulfillableConsolidation.PickTicketOrderMismatch",
        $"Pick ticket '{pickTicketId}' belongs to order '{pickTicketOrderId}' but other supplied pick tickets belong to order '{firstPickTicketOrderId}'. All pick tickets on a consolidation must belong to the same order.");

    /// <summary>
    /// Only the actual type is passed in, while the message fixes the accepted types as SalesOrder
    /// or TransferOrder.
    /// </summary>
    public static Error OrderTypeMismatch(OrderType actual) => Error.Validation(
        "FulfillableConsolidation.OrderTypeMismatch",
        $"Order type '{actual}' is incompatible with a fulfillable consolidation (expected SalesOrder or TransferOrder).");

    public static Error WrongConsolidationType => Error.Validation(
        "FulfillableConsolidation.WrongConsolidationType",
        "The referenced consolidation is not a fulfillable consolidation.");

    /// <summary>
    /// This is a conflict rather than a validation error, because the request is well formed but
    /// the ticket already belongs to another consolidation, whose id is reported.
    /// </summary>
    public static Error PickTicketAlreadyAttached(Guid pickTicketId, Guid existingConsolidationId) => Error.Conflict(
        "FulfillableConsolidation.PickTicketAlreadyAttached",
        $"Pick ticket '{pickTicketId}' is already attached to consolidation '{existingConsolidationId}'.");

    public static Error PickTicketNotEligible(Guid pickTicketId, PickTicketStatus status) => Error.Validation(
        "FulfillableConsolidation.PickTicketNotEligible",
        $"Pick ticket '{pickTicketId}' is in status '{status}' and cannot be attached.");

    public static Error InvalidTransition(PickTicketConsolidationStatus from, PickTicketConsolidationStatus to) => Error.Validation(
        "FulfillableConsolidation.InvalidTransition",
        $"Invalid status transition from '{from}' to '{to}'.");

    public static Error ConsolidationTerminal(Guid id, PickTicketConsolidationStatus status) => Error.Conflict(
        "FulfillableConsolidation.ConsolidationTerminal",
        $"Consolidation '{id}' is in terminal status '{status}'.");

    /// <summary>
    /// Deletion is blocked for Completed consolidations and, separately, for any with fulfillments.
    /// These are distinct errors, so the rule that applied can be told apart.
    /// </summary>
    public static Error CompletedCannotDelete(Guid id) => Error.Conflict(
        "FulfillableConsolidation.CompletedCannotDelete",
        $"Consolidation '{id}' is in status 'Completed' and cannot be deleted. Completed consolidations preserve fulfillment history.");

    public static Error HasFulfillmentsCannotDelete(Guid id) => Error.Conflict(
        "FulfillableConsolidation.HasFulfillmentsCannotDelete",
        $"Consolidation '{id}' has fulfillments and cannot be deleted. Please delete all fulfillments before deleting the consolidation.");

    public static Error PickTicketRemoveBlockedByPacks(Guid pickTicketId) => Error.Conflict(
        "FulfillableConsolidation.PickTicketRemoveBlockedByPacks",
        $"Pick ticket '{pickTicketId}' cannot be removed because its consolidation lines have already been packed.");

    /// <summary>
    /// Unlike PickTicketRemoveBlockedByPacks, this names no id, since it concerns the whole
    /// consolidation.
    /// </summary>
    public static Error FacilityChangeBlockedByPacks => Error.Conflict(
        "FulfillableConsolidation.FacilityChangeBlockedByPacks",
        "Facility cannot be changed while shipping packages exist on the consolidation.");

    public static Error SameConsolidationCannotMerge => Error.Validation(
        "FulfillableConsolidation.SameConsolidationCannotMerge",
        "Source consolidation and destination consolidation must be different.");

    public static Error OrderMismatchCannotMerge => Error.Validation(
        "FulfillableConsolidation.OrderMismatchCannotMerge",
        "Consolidations must be from the same order to merge.");

    public static Error TerminalCannotMerge(Guid id, PickTicketConsolidationStatus status) => Error.Conflict(
        "FulfillableConsolidation.TerminalCannotMerge",
        $"Consolidation '{id}' is in terminal status '{status}' and cannot be merged.");

    /// <summary>
    /// This is classed as Validation even though it reflects line state, unlike the Conflict used
    /// for terminal status.
    /// </summary>
    public static Error PackActiveCannotMerge => Error.Validation(
        "FulfillableConsolidation.PackActiveCannotMerge",
        "Cannot merge consolidations because lines are pack active.");

    public static Error LineConfigurationMissing => Error.Validation(
        "FulfillableConsolidation.LineConfigurationMissing",
        "No line field configuration found for consolidation lines.");

    /// <summary>
    /// The caller passes error text that is already joined. The message reports that the merge
    /// itself happened and only deleting the source failed, so this is a partial outcome.
    /// </summary>
    public static Error SourceDeleteFailedAfterMerge(string errors) => Error.Failure(
        "FulfillableConsolidation.SourceDeleteFailedAfterMerge",
        $"Consolidations merged but could not delete the source consolidation: {errors}");

    /// <summary>
    /// This is a Conflict carrying the clashing consolidation number in its message.
    /// </summary>
    public static Error DuplicateNumber(string number) => Error.Conflict(
        "FulfillableConsolidation.DuplicateNumber",
        $"A consolidation already exists with number '{number}'.");

    public static Error ItemMasterRequired => Error.Validation(
        "FulfillableConsolidation.ItemMasterRequired",
        "Consolidation lines require an ItemMaster.");

    public static Error NotImplemented(string memberName) => Error.Failure(
        "FulfillableConsolidation.NotImplemented",
        $"{memberName} has not been implemented yet.");
}
