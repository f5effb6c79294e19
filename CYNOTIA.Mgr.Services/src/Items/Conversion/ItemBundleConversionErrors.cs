/*
 * Defines the ErrorOr errors for converting an item into a bundle, each with a code prefixed
 * "ItemBundleConversion.". Validation errors are for a request that is missing a user or usable
 * components. NotFound errors are for a missing item, component or active BOM. Conflict errors are
 * for an item whose current state blocks conversion. Errors that take no arguments are shared
 * static fields, while the others are built per call so that the message can include the item.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

using ErrorOr;

namespace CYNOTIA.Mgr.Services.Items.Conversion;


internal static class ItemBundleConversionErrors
{
    public static readonly Error UserRequired = Error.Validation(
        "ItemBundleConversion.UserRequired",
        "A user is required to convert an item.");

    /// <summary>
    /// The message implies that components with a zero or lower quantity do not count toward the
    /// minimum of one.
    /// </summary>
    public static readonly Error NoComponents = Error.Validation(
        "ItemBundleConversion.NoComponents",
        "At least one component with a quantity greater than zero is required.");

    /// <summary>
    /// This covers a component list that held only the bundle's own SKU, which leaves no components
    /// once that SKU is excluded.
    /// </summary>
    public static readonly Error NoComponentsAfterSelfReference = Error.Validation(
        "ItemBundleConversion.NoComponentsAfterSelfReference",
        "No components remain after excluding the bundle's own SKU.");

    public static Error ItemMasterNotFound(int itemMasterId) =>
        Error.NotFound(
            "ItemBundleConversion.ItemMasterNotFound",
            $"ItemMaster {itemMasterId} not found.");

    /// <summary>
    /// Only items that are not already some other FulfillmentType may be converted, and the current
    /// type is shown in the message.
    /// </summary>
    public static Error NotAPlainItem(string itemNumber, FulfillmentType fulfillmentType) =>
        Error.Conflict(
            "ItemBundleConversion.NotAPlainItem",
            $"Item '{itemNumber}' is already a {fulfillmentType}; only plain items can be converted to a bundle.");

    /// <summary>
    /// This is a Conflict rather than a Validation error because the request itself is valid and
    /// only the item's stock blocks it.
    /// </summary>
    public static Error ItemHasInventory(string itemNumber) =>
        Error.Conflict(
            "ItemBundleConversion.ItemHasInventory",
            "Item '" + itemNumber + "' has inventory on hand. A bundle parent SKU is never stocked, so the inventory must be cleared first.");

    public static Error ComponentNotFound(string itemNumber) =>
        Error.NotFound(
            "ItemBundleConversion.ComponentNotFound",
            "Component item '" + itemNumber + "' not found.");

    /// <summary>
    /// Without an active BOM version there is no component list to copy onto the item's order
    /// lines.
    /// </summary>
    public static Error ActiveBomNotFound(string itemNumber) =>
        Error.NotFound(
            "ItemBundleConversion.ActiveBomNotFound",
            "Item '" + itemNumber + "' has no active BOM version, so there is nothing to snapshot onto its order lines.");
}
