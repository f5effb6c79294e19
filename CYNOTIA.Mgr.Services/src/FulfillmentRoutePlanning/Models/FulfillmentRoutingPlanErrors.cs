/*
 * Supplies the errors that routing plan planning returns, as ErrorOr Error values with codes
 * prefixed "FulfillmentRoutingPlan.". Each property is expression-bodied, so every read builds a
 * fresh Error. The kind chosen (validation, not-found or conflict) is what callers and any error
 * mapping can branch on.
 */
using ErrorOr;

using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutePlanning.Models;

/// <summary>
/// Validation, not-found, and conflict errors surfaced while planning fulfillment routing.
/// </summary>
public static class FulfillmentRoutingPlanErrors {

  public static Error CreatedByRequired => Error.Validation(
    "FulfillmentRoutingPlan.CreatedByRequired",
    "Created by can't be blank.");

  public static Error OrderIdRequired => Error.Validation(
    "FulfillmentRoutingPlan.OrderIdRequired",
    "Order id can't be empty.");

  public static Error OrderNotFound => Error.NotFound(
    "FulfillmentRoutingPlan.OrderNotFound",
    "Could not find a fulfillable order with that id.");

  /// <summary>
  /// The code reads "FulfillmentRoutingPlan.AlreadyExists", not the property name, so match on that
  /// string.
  /// </summary>
  public static Error PlanAlreadyExists => Error.Conflict(
    "FulfillmentRoutingPlan.AlreadyExists",
    "A routing plan already exists for this order.");

  public static Error OrderProcessMissing => Error.Validation(
    "FulfillmentRoutingPlan.OrderProcessMissing",
    "The order has no order process configured.");

  public static Error RoutingProcessMissing => Error.Validation(
    "FulfillmentRoutingPlan.RoutingProcessMissing",
    "The order's order process has no routing process configured.");

  public static Error OrderHasNoLines => Error.Validation(
    "FulfillmentRoutingPlan.OrderHasNoLines",
    "The order has no lines to fulfill.");

  /// <summary>
  /// Classed as a conflict rather than a validation error: the request is well formed, but current
  /// facility state gives no match.
  /// </summary>
  public static Error NoEligibleFacilities => Error.Conflict(
    "FulfillmentRoutingPlan.NoEligibleFacilities",
    "No facilities are eligible to fulfill this order.");

  /// <summary>
  /// The enum value is formatted through ToString, so the message carries the member name, or the
  /// number for an undefined value.
  /// </summary>
  public static Error UnsupportedRoutingMode(FulfillmentRoutingMode mode) => Error.Validation(
    "FulfillmentRoutingPlan.UnsupportedRoutingMode",
    $"Routing mode '{mode}' is not yet supported by the planning service.");
}
