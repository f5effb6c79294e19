/*
 * Builds the ErrorOr Error values for the receive-a-purchase-order use case, each with a code
 * prefixed "PoReceive." and a message for the caller. The factory sets the kind of error:
 * Validation for malformed request data, NotFound for names that don't resolve, Conflict for
 * well-formed requests that clash with settings, items or existing POs, and Failure for saves or
 * inventory posts that fail. Methods take the values to show, such as line numbers, names or
 * limits, and place them in the message.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;

/// <summary>
/// Catalogue of validation failures for the receive-a-purchase-order use case.
/// </summary>
public static class PoReceiveErrors
{
    /// <summary>
    /// No data was supplied on the request.
    /// </summary>
    public static Error DataRequired =>
        Error.Validation("PoReceive.DataRequired", "No data received.");

    /// <summary>
    /// Errors without inputs are expression-bodied properties, so each read calls the factory again
    /// rather than returning a stored instance.
    /// </summary>
    public static Error PoNumberRequired =>
        Error.Validation("PoReceive.PoNumberRequired", "PO number can't be blank.");

    /// <summary>
    /// maxLength only appears in the text. With 25, the message reads "PO number can't be longer
    /// than 25 characters."
    /// </summary>
    public static Error PoNumberTooLong(int maxLength) =>
        Error.Validation("PoReceive.PoNumberTooLong", $"PO number can't be longer than {maxLength} characters.");

    public static Error LinesRequired =>
        Error.Validation("PoReceive.LinesRequired", "A received PO must have at least one line.");

    /// <summary>
    /// maxLines is shown exactly as given, so 500 gives "more than 500 lines", and the message
    /// tells the caller to split the PO.
    /// </summary>
    public static Error TooManyLines(int maxLines) =>
        Error.Validation("PoReceive.TooManyLines",
            $"A received PO can't have more than {maxLines} lines. Split the PO and submit it in parts.");

    /// <summary>
    /// string.Concat joins the interpolated opening with a literal tail. The message links the
    /// limit to receiving into a location and names a cart as the alternative.
    /// </summary>
    public static Error TooManyLinesForStorage(int maxLines) =>
        Error.Validation("PoReceive.TooManyLinesForStorage",
            string.Concat($"A PO received directly into a location can't have more than {maxLines} lines, because each ",
                "distinct item and lot posts inventory individually. Receive to a cart instead, or split the PO."));

    public static Error ItemNumberRequired(int lineNumber) =>
        Error.Validation("PoReceive.ItemNumberRequired", $"PO line {lineNumber}: item number can't be blank.");

    public static Error LineDescriptionTooLong(int lineNumber, int maxLength) =>
        Error.Validation("PoReceive.LineDescriptionTooLong",
            $"PO line {lineNumber}: line description can't be longer than {maxLength} characters.");

    public static Error DestinationRequired =>
        Error.Validation("PoReceive.DestinationRequired",
            "Exactly one of destination.locationName or destination.cartLabel must be supplied.");

    public static Error ClientRequired =>
        Error.Validation("PoReceive.ClientRequired", "Client is required when using the Client Portal.");

    /// <summary>
    /// This is a Conflict rather than a Validation error, because the name is well formed but
    /// points at the location that the message rules out.
    /// </summary>
    public static Error UnknownLocationDisallowed =>
        Error.Conflict("PoReceive.UnknownLocationDisallowed",
            "Can't receive inventory into the UNKNOWN location.");

    public static Error AppSettingsNotResolved =>
        Error.Conflict("PoReceive.AppSettingsNotResolved", "Could not resolve app settings.");

    public static Error OrderManagementProcessNotSupported =>
        Error.Conflict("PoReceive.OrderManagementProcessNotSupported",
            "This endpoint is only available in the new order management process. Please contact support.");

    public static Error ClientNotFound(string client) =>
        Error.NotFound("PoReceive.ClientNotFound", $"Could not find client, '{client}'.");

    public static Error LocationNotFound(string name) =>
        Error.NotFound("PoReceive.LocationNotFound", $"Could not find location, '{name}'.");

    public static Error CartNotFound(string label) =>
        Error.NotFound("PoReceive.CartNotFound", $"Could not find cart, '{label}'.");

    public static Error FacilityNotFound(string name) =>
        Error.NotFound("PoReceive.FacilityNotFound", $"Could not find an active facility named '{name}'.");

    /// <summary>
    /// itemNumbers is one preformatted string, so the caller must join several numbers. For
    /// example, "A1, B2" gives "...with the following numbers: A1, B2."
    /// </summary>
    public static Error ItemsNotFound(string itemNumbers) =>
        Error.NotFound("PoReceive.ItemsNotFound", $"Could not find items with the following numbers: {itemNumbers}.");

    public static Error ItemsAreBundles(string itemNumbers) =>
        Error.Conflict("PoReceive.ItemsAreBundles", $"Can't use an item bundle as a PO line item: {itemNumbers}.");

    public static Error ItemsAreAliases(string itemNumbers) =>
        Error.Conflict("PoReceive.ItemsAreAliases", $"Can't use an item alias as a PO line item: {itemNumbers}.");

    public static Error ItemsInactive(string itemNumbers) =>
        Error.Conflict("PoReceive.ItemsInactive", $"The following items are inactive: {itemNumbers}.");

    public static Error ItemsNotStockable(string itemNumbers) =>
        Error.Conflict("PoReceive.ItemsNotStockable",
            $"Non-inventory items can't be received directly into a location because doing so would create inventory for them: {itemNumbers}. Receive to a cart instead.");

    /// <summary>
    /// The message includes the existing id and says that a repeated request already succeeded, so
    /// a caller can tell a retry apart from a real clash.
    /// </summary>
    public static Error PoNumberAlreadyExists(string poNumber, int poHeaderId) =>
        Error.Conflict("PoReceive.PoNumberAlreadyExists",
            string.Concat($"A PO already exists with the number '{poNumber}' (id {poHeaderId}). ",
                "If this is a retry, the original request succeeded and no further action is needed."));

    public static Error ExternalIdAlreadyExists(string externalId, string poNumber) =>
        Error.Conflict("PoReceive.ExternalIdAlreadyExists",
            $"A PO already exists with external ID '{externalId}' (PO '{poNumber}').");

    public static Error DuplicateLineNumbers(string lineNumbers) =>
        Error.Validation("PoReceive.DuplicateLineNumbers", $"Duplicate PO line numbers: {lineNumbers}.");

    /// <summary>
    /// The quantity checks have separate codes. NegativeExpectedQuantity covers values below zero,
    /// while ExpectedQuantityRequired and ReceivedQuantityInvalid cover values that must be above
    /// zero.
    /// </summary>
    public static Error NegativeExpectedQuantity(int lineNumber) =>
        Error.Validation("PoReceive.NegativeExpectedQuantity",
            $"PO line {lineNumber}: expected quantity can't be negative.");

    public static Error ExpectedQuantityRequired(int lineNumber) =>
        Error.Validation("PoReceive.ExpectedQuantityRequired",
            $"PO line {lineNumber}: expected quantity must be greater than zero.");

    public static Error ReceivedQuantityInvalid(int lineNumber) =>
        Error.Validation("PoReceive.ReceivedQuantityInvalid",
            $"PO line {lineNumber}: received quantity must be greater than zero.");

    public static Error OverReceivingNotAllowed(int lineNumber, int received, int expected) =>
        Error.Validation("PoReceive.OverReceivingNotAllowed",
            string.Concat($"PO line {lineNumber}: received quantity {received} exceeds expected quantity {expected}. ",
                "Set options.allowOverReceiving to permit this."));

    public static Error CaseUomNotEnabled(int lineNumber) =>
        Error.Validation("PoReceive.CaseUomNotEnabled",
            $"PO line {lineNumber}: system is not configured for case UOM.");

    /// <summary>
    /// fieldName is shown as given. The earliest allowed date is fixed in the message text and is
    /// not passed in.
    /// </summary>
    public static Error DateTimeOutOfRange(string fieldName) =>
        Error.Validation("PoReceive.DateTimeOutOfRange", $"{fieldName} must be on or after 1753-01-01.");

    public static Error LotNumberRequired(int lineNumber, string itemNumber) =>
        Error.Validation("PoReceive.LotNumberRequired",
            $"PO line {lineNumber}: item '{itemNumber}' requires a lot number.");

    /// <summary>
    /// locType is interpolated, so the LocationType member name appears after "is a".
    /// </summary>
    public static Error LocationTypeNotStorable(string name, LocationType locType) =>
        Error.Conflict("PoReceive.LocationTypeNotStorable",
            string.Concat($"Location '{name}' is a {locType} location. Inventory can only be received directly into ",
                "Pick, Reserve, Hold, BackStock or Replenish locations. Receive to a cart instead to leave the stock as open putaway work."));

    public static Error LocationMultipleItemsDisabled(string name) =>
        Error.Conflict("PoReceive.LocationMultipleItemsDisabled",
            $"Location '{name}' would end up holding more than one item and 'Multiple Items' is turned off.");

    public static Error LocationMultipleLotsDisabled(string name) =>
        Error.Conflict("PoReceive.LocationMultipleLotsDisabled",
            $"Location '{name}' would end up holding more than one lot and 'Allow Multiple Lots' is turned off.");

    /// <summary>
    /// This Failure describes a partly completed request: the PO was created and received but no
    /// stock was posted. The message therefore names the PO and its id and warns against a retry.
    /// </summary>
    public static Error InventoryPostFailed(string poNumber, int poHeaderId, string locationName) =>
        Error.Failure("PoReceive.InventoryPostFailed",
            string.Concat($"PO '{poNumber}' (id {poHeaderId}) was created and received to location '{locationName}', but ",
                "inventory could not be posted. The receipt is left awaiting putaway and no stock was created. ",
                "Do not retry the request; finish or reverse the receipt from the purchase order screen in the manager, ",
                "which is where receipts held at a location are visible."));

    /// <summary>
    /// The first Concat argument is two interpolated strings joined with +. The state reported here
    /// comes later than in InventoryPostFailed: stock exists and only the putaway record is
    /// missing.
    /// </summary>
    public static Error PutawayCommitFailed(string poNumber, int poHeaderId, string locationName) =>
        Error.Failure("PoReceive.PutawayCommitFailed",
            string.Concat($"PO '{poNumber}' (id {poHeaderId}) was received and inventory was created in location " +
                $"'{locationName}', but the putaway record could not be saved. Do not retry the request; the ",
                "stock already exists. Reconcile the receipt from the purchase order screen in the manager."));

    /// <summary>
    /// This error carries no PO number or id, unlike the two failures above.
    /// </summary>
    public static Error SaveFailed =>
        Error.Failure("PoReceive.SaveFailed", "Could not save the received purchase order.");
}
