/*
 * Holds the fixed set of ErrorOr errors for order-line invariants, grouped by line shape: plain
 * item, bundle, kit, configurable kit and custom. Every entry is a static readonly Error built
 * once, except ItemMasterNotFound, which is a method because its text carries an id. All codes
 * share the "OrderLine." prefix, so callers can match on code alone.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.OrderLines.Validation;

/// <summary>
/// Shared structured errors for OrderLine snapshot / shape invariants.
/// Lives in its own file so any service that needs one of these errors doesn't have to
/// depend on the validator's concrete class.
/// </summary>
internal static class OrderLineInvariantErrors
{
    /// <summary>
    /// Built once when the class initializes, so every caller gets the same code and description.
    /// </summary>
    public static readonly Error ItemMasterRequired = Error.Validation(
        code: "OrderLine.ItemMasterRequired",
        description: "Item-backed order lines must reference an ItemMaster.");

    /// <summary>
    /// Each call builds a new error; id 42 gives "ItemMaster 42 could not be loaded for snapshot
    /// validation." This is the only NotFound error here, so a missing record can be told apart
    /// from a broken rule, which is always Validation.
    /// </summary>
    public static Error ItemMasterNotFound(int itemMasterId) => Error.NotFound(
        code: "OrderLine.ItemMasterNotFound",
        description: $"ItemMaster {itemMasterId} could not be loaded for snapshot validation.");

    /// <summary>
    /// Checks the stored snapshot against the parent's current FulfillmentType, not against the
    /// frozen BOM version.
    /// </summary>
    public static readonly Error SnapshotMismatch = Error.Validation(
        code: "OrderLine.SnapshotMismatch",
        description: "FulfillmentTypeSnapshot does not match the current parent ItemMaster.FulfillmentType. Snapshots must be captured from the live catalog at creation time.");

    public static readonly Error PlainItemFieldsMustBeNull = Error.Validation(
        code: "OrderLine.PlainItemFieldsMustBeNull",
        description: "Plain-item order lines must have null SourceItemBomVersionId, KitConfigurationId, and WorkOrderLink.");

    /// <summary>
    /// The bundle, kit and configurable-kit groups share one pattern: a required source version, a
    /// parent whose FulfillmentType matches, and a rule on the extra fields.
    /// </summary>
    public static readonly Error BundleRequiresSourceVersion = Error.Validation(
        code: "OrderLine.BundleRequiresSourceVersion",
        description: "Bundle-snapshot order lines must reference a frozen ItemBomVersion via SourceItemBomVersionId.");

    public static readonly Error BundleParentMustBeBundle = Error.Validation(
        code: "OrderLine.BundleParentMustBeBundle",
        description: "The frozen SourceItemBomVersion's parent item does not carry FulfillmentType = Bundle.");

    public static readonly Error BundleFieldsMustBeNull = Error.Validation(
        code: "OrderLine.BundleFieldsMustBeNull",
        description: "Bundle-snapshot order lines must have null KitConfigurationId and WorkOrderLink.");

    public static readonly Error KitRequiresSourceVersion = Error.Validation(
        code: "OrderLine.KitRequiresSourceVersion",
        description: "Kit-snapshot order lines must reference a frozen ItemBomVersion via SourceItemBomVersionId.");

    public static readonly Error KitParentMustBeKit = Error.Validation(
        code: "OrderLine.KitParentMustBeKit",
        description: "The frozen SourceItemBomVersion's parent item does not carry FulfillmentType = Kit.");

    /// <summary>
    /// KitConfigurationId is what separates the two kit shapes: plain kits must leave it null, and
    /// configurable kits must set it.
    /// </summary>
    public static readonly Error KitMustNotHaveConfiguration = Error.Validation(
        code: "OrderLine.KitMustNotHaveConfiguration",
        description: "Plain Kit-snapshot order lines must not carry a KitConfigurationId; configurable kits use the KitConfigurable snapshot.");

    public static readonly Error KitConfigurableRequiresConfiguration = Error.Validation(
        code: "OrderLine.KitConfigurableRequiresConfiguration",
        description: "KitConfigurable-snapshot order lines must carry a KitConfigurationId.");

    public static readonly Error KitConfigurableParentMustMatch = Error.Validation(
        code: "OrderLine.KitConfigurableParentMustMatch",
        description: "The frozen SourceItemBomVersion's parent item does not carry FulfillmentType = KitConfigurable.");

    public static readonly Error CustomDescriptionRequired = Error.Validation(
        code: "OrderLine.CustomDescriptionRequired",
        description: "Custom order lines must carry a non-empty Description.");
}
