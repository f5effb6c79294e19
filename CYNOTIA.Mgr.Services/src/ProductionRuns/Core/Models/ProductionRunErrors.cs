/*
 * Catalog of the ErrorOr errors for production runs, by kind: NotFound for missing records,
 * Validation for bad input or quantities, and Conflict for state that blocks an action. Fixed
 * cases are properties. Cases carrying ids, scans or counts are methods that format them into the
 * Description while the Code stays the same, so a caller matching on Code gets one value whatever
 * the arguments.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

/// <summary>
/// Error codes are prefixed "ProductionRun." so callers can match on Code; each property builds a
/// new Error on every read.
/// </summary>
public static class ProductionRunErrors
{
    /// <summary>
    /// Run-level lookup failure; misses on a line, consumption or supply line have their own codes
    /// below.
    /// </summary>
    public static Error NotFound => Error.NotFound(
        "ProductionRun.NotFound", "Could not find production run.");

    public static Error LineNotFound => Error.NotFound(
        "ProductionRun.LineNotFound", "Could not find production run line.");

    public static Error ConsumptionNotFound => Error.NotFound(
        "ProductionRun.ConsumptionNotFound", "Could not find the consumption.");

    /// <summary>
    /// The supply line here is the assembly consolidation line that
    /// GenerateProductionsComponentConsumption refers to by AssemblyConsolidationLineId.
    /// </summary>
    public static Error SupplyLineNotFound => Error.NotFound(
        "ProductionRun.SupplyLineNotFound", "Could not find the assembly consolidation line to consume from.");

    public static Error FacilityNotFound => Error.NotFound(
        "ProductionRun.FacilityNotFound", "Could not find the specified facility.");

    public static Error WorkOrderNotFound => Error.NotFound(
        "ProductionRun.WorkOrderNotFound", "Could not find the work order.");

    public static Error PickTicketNotFound => Error.NotFound(
        "ProductionRun.PickTicketNotFound", "Could not find the pick ticket.");

    /// <summary>
    /// The Guid is put in quotes in the message using its default hyphenated string form.
    /// </summary>
    public static Error OrderLineNotFound(Guid orderLineId) => Error.NotFound(
        "ProductionRun.OrderLineNotFound", $"Could not find order line '{orderLineId}'.");

    /// <summary>
    /// The scanned text is placed in the message as received.
    /// </summary>
    public static Error DestinationNotFound(string scan) => Error.NotFound(
        "ProductionRun.DestinationNotFound", $"No location matches '{scan}'.");

    /// <summary>
    /// Every error from here to PickTicketNotWorkOrder is a Validation error, so only the Code
    /// tells them apart.
    /// </summary>
    public static Error QuantityRequired => Error.Validation(
        "ProductionRun.QuantityRequired", "Quantity must be at least 1.");

    public static Error FacilityRequired => Error.Validation(
        "ProductionRun.FacilityRequired", "A production run needs a facility.");

    public static Error LinesRequired => Error.Validation(
        "ProductionRun.LinesRequired", "A production run needs at least one line with a quantity.");

    public static Error DestinationRequired => Error.Validation(
        "ProductionRun.DestinationRequired", "A destination location is required.");

    public static Error OrderLineNotKit(Guid orderLineId) => Error.Validation(
        "ProductionRun.OrderLineNotKit", $"Order line '{orderLineId}' is not a kit line of a work order.");

    public static Error LinesFacilityMismatch => Error.Validation(
        "ProductionRun.LinesFacilityMismatch", "Every line's work order must be in the run's facility.");

    /// <summary>
    /// Differs from LinesFacilityMismatch in its code and in naming the run's id in the message.
    /// </summary>
    public static Error FacilityMismatch(Guid runId) => Error.Validation(
        "ProductionRun.FacilityMismatch", $"The work order is not in the facility of production run '{runId}'.");

    /// <summary>
    /// Two codes cover an over-large quantity: this one names the order line, while
    /// LineQuantityExceedsOpen gives only the amount left.
    /// </summary>
    public static Error ExceedsOpenQuantity(Guid orderLineId, int openQuantity) => Error.Validation(
        "ProductionRun.ExceedsOpenQuantity", $"Order line '{orderLineId}' has only {openQuantity} left to put on a run.");

    public static Error LineQuantityExceedsOpen(int openQuantity) => Error.Validation(
        "ProductionRun.LineQuantityExceedsOpen", $"The order line has only {openQuantity} left for this run line.");

    public static Error LineQuantityBelowProduced(int producedQuantity) => Error.Validation(
        "ProductionRun.LineQuantityBelowProduced", $"The line quantity can't be below the {producedQuantity} already produced.");

    /// <summary>
    /// The message places consumed before the component: LineQuantityBelowConsumed(12, 5) reads
    /// "... fewer than the 5 of component 12 already consumed."
    /// </summary>
    public static Error LineQuantityBelowConsumed(int componentItemMasterId, int consumed) => Error.Validation(
        "ProductionRun.LineQuantityBelowConsumed", $"The line quantity needs fewer than the {consumed} of component {componentItemMasterId} already consumed.");

    /// <summary>
    /// Exactly one source: a cart supply line or a location.
    /// </summary>
    public static Error ConsumptionSourceRequired => Error.Validation(
        "ProductionRun.ConsumptionSourceRequired", "Give either a cart supply line or a source location, not both.");

    public static Error ComponentItemRequired => Error.Validation(
        "ProductionRun.ComponentItemRequired", "A consumption from a location needs the component item.");

    public static Error ComponentNotInBom(int componentItemMasterId) => Error.Validation(
        "ProductionRun.ComponentNotInBom", $"Item {componentItemMasterId} is not a component of the line's BOM.");

    /// <summary>
    /// This is Validation, not NotFound. The message tells callers that components without lot or
    /// serial tracking are drawn automatically.
    /// </summary>
    public static Error ComponentNotTracked(int componentItemMasterId) => Error.Validation(
        "ProductionRun.ComponentNotTracked", $"Component {componentItemMasterId} is not lot or serial tracked and is drawn automatically.");

    /// <summary>
    /// ExcessConsumption(12, 10, 4) gives "Component 12 is capped at 10 for this line and 4 is
    /// already consumed."; the cap and the existing amount are only formatted here, not compared.
    /// </summary>
    public static Error ExcessConsumption(int componentItemMasterId, int cap, int existing) => Error.Validation(
        "ProductionRun.ExcessConsumption", $"Component {componentItemMasterId} is capped at {cap} for this line and {existing} is already consumed.");

    public static Error InsufficientCartSupply(int remaining) => Error.Validation(
        "ProductionRun.InsufficientCartSupply", $"The cart supply line has only {remaining} left.");

    public static Error InsufficientConsumption(int componentItemMasterId, int required, int consumed) => Error.Validation(
        "ProductionRun.InsufficientConsumption", $"Component {componentItemMasterId} needs {required} consumed but only {consumed} is.");

    public static Error ProductionExceedsLineQuantity(int lineQuantity, int alreadyProduced) => Error.Validation(
        "ProductionRun.ProductionExceedsLineQuantity", $"The line is for {lineQuantity} and {alreadyProduced} is already produced.");

    /// <summary>
    /// quantity is printed twice, as kits and as serials needed: KitSerialCountMismatch(3, 2) gives
    /// "3 kit(s) need 3 serial(s); 2 given."
    /// </summary>
    public static Error KitSerialCountMismatch(int quantity, int serialCount) => Error.Validation(
        "ProductionRun.KitSerialCountMismatch", $"{quantity} kit(s) need {quantity} serial(s); {serialCount} given.");

    public static Error KitLotRequired => Error.Validation(
        "ProductionRun.KitLotRequired", "The kit item requires a lot.");

    public static Error LineHasNoBom => Error.Validation(
        "ProductionRun.LineHasNoBom", "The run line has no BOM to build from.");

    /// <summary>
    /// Component counterpart of KitSerialCountMismatch; it also names the component item.
    /// </summary>
    public static Error SerialCountMismatch(int componentItemMasterId, int quantity, int serialCount) => Error.Validation(
        "ProductionRun.SerialCountMismatch", $"Component {componentItemMasterId} needs {quantity} serial(s); {serialCount} given.");

    /// <summary>
    /// TrackedConsumptionMismatch(7, 4, 6) reads "Component 7 needs exactly 4; 6 supplied.", so one
    /// code serves both too few and too many.
    /// </summary>
    public static Error TrackedConsumptionMismatch(int componentItemMasterId, int required, int supplied) => Error.Validation(
        "ProductionRun.TrackedConsumptionMismatch", $"Component {componentItemMasterId} needs exactly {required}; {supplied} supplied.");

    public static Error InsufficientBuildable(int buildable) => Error.Validation(
        "ProductionRun.InsufficientBuildable", $"The station's stock builds only {buildable} kit(s).");

    /// <summary>
    /// Validation rather than NotFound, unlike PickTicketNotFound, and it names the ticket by id.
    /// </summary>
    public static Error PickTicketNotWorkOrder(Guid pickTicketId) => Error.Validation(
        "ProductionRun.PickTicketNotWorkOrder", $"Pick ticket '{pickTicketId}' is not for a work order.");

    /// <summary>
    /// Conflict, not Validation: the request is well formed and only the recorded activity blocks it.
    /// </summary>
    public static Error HasProductionActivity => Error.Conflict(
        "ProductionRun.HasProductionActivity", "The run has production or consumption recorded and can't be deleted.");

    /// <summary>
    /// Line-level counterpart of HasProductionActivity, of the same Conflict kind.
    /// </summary>
    public static Error LineHasActivity => Error.Conflict(
        "ProductionRun.LineHasActivity", "The line has production or consumption recorded and can't be deleted.");

    /// <summary>
    /// CannotHold and CannotRelease are Conflicts on the run's status. Their messages give the
    /// allowed starting states: draft or available for hold, on hold for release.
    /// </summary>
    public static Error CannotHold => Error.Conflict(
        "ProductionRun.CannotHold", "Only a draft or available run can be put on hold.");

    public static Error CannotRelease => Error.Conflict(
        "ProductionRun.CannotRelease", "Only a run on hold can be released.");
}
