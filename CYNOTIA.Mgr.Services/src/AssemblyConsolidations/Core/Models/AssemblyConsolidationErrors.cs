/*
 * Defines the ErrorOr errors that assembly consolidation operations return. Each one is either a
 * static property with a fixed message or a static method that puts the offending ids, status or
 * number into its description. An expression-bodied property builds its Error anew on every read,
 * so nothing is cached or shared between callers.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Core.Models;

/// <summary>
/// Error codes are prefixed "AssemblyConsolidation." so callers can match on Code; NotFound,
/// Validation, Conflict and Failure kinds map to distinct outcomes.
/// </summary>
public static class AssemblyConsolidationErrors
{
    public static Error NotFound => Error.NotFound(
        "AssemblyConsolidation.NotFound",
        "Assembly consolidation not found.");

    public static Error OrderNotFound => Error.NotFound(
        "AssemblyConsolidation.OrderNotFound",
        "Parent order not found.");

    public static Error PickTicketNotFound => Error.NotFound(
        "AssemblyConsolidation.PickTicketNotFound",
        "Pick ticket not found.");

    /// <summary>
    /// This is a Validation error rather than NotFound, because an empty pick ticket list is a
    /// malformed request and not a missing record.
    /// </summary>
    public static Error PickTicketIdsRequired => Error.Validation(
        "AssemblyConsolidation.PickTicketIdsRequired",
        "At least one pick ticket must be supplied when creating a consolidation.");

    /// <summary>
    /// The first two arguments are the ticket that broke the rule and that ticket's own order. The
    /// third is the order of the other supplied tickets, so the message names both orders.
    /// </summary>
    public static Error PickTicketOrderMismatch(Guid pickTicketId, Guid pickTicketOrderId, Guid firstPickTicketOrderId) => Error.Validation(
        "AssemblyConsolidation.PickTicketOrderMismatch",
        $"Pick ticket '{pickTicketId}' belongs to order '{pickTicketOrderId}' but other supplied pick tickets belong to order '{firstPickTicketOrderId}'. All pick tickets on a consolidation must belong to the same order.");

    /// <summary>
    /// Only work orders back an assembly consolidation; the actual type is echoed for diagnosis.
    /// </summary>
    public static Error OrderTypeMismatch(OrderType actual) => Error.Validation(
        "AssemblyConsolidation.OrderTypeMismatch",
        $"Order type '{actual}' is incompatible with an assembly consolidation (expected WorkOrder).");

    public static Error WrongConsolidationType => Error.Validation(
        "AssemblyConsolidation.WrongConsolidationType",
        "The referenced consolidation is not an assembly consolidation.");

    /// <summary>
    /// This is a Conflict rather than a Validation error: the ticket itself is acceptable but is
    /// already held by another consolidation, whose id is reported.
    /// </summary>
    public static Error PickTicketAlreadyAttached(Guid pickTicketId, Guid existingConsolidationId) => Error.Conflict(
        "AssemblyConsolidation.PickTicketAlreadyAttached",
        $"Pick ticket '{pickTicketId}' is already attached to consolidation '{existingConsolidationId}'.");

    /// <summary>
    /// Interpolating the status writes its enum member name into the message, together with the
    /// consolidation id.
    /// </summary>
    public static Error ConsolidationTerminal(Guid id, PickTicketConsolidationStatus status) => Error.Conflict(
        "AssemblyConsolidation.ConsolidationTerminal",
        $"Consolidation '{id}' is in terminal status '{status}'.");

    /// <summary>
    /// The clashing number is echoed as given, so the caller can show which number is taken.
    /// </summary>
    public static Error DuplicateNumber(string number) => Error.Conflict(
        "AssemblyConsolidation.DuplicateNumber",
        $"A consolidation already exists with number '{number}'.");

    public static Error NotImplemented(string memberName) => Error.Failure(
        "AssemblyConsolidation.NotImplemented",
        $"{memberName} has not been implemented yet.");
}
