/*
 * Holds the errors the BOM service returns through ErrorOr instead of throwing. Errors with no
 * variable part are shared static instances. The others are built per call, so the message can
 * name the offending item, version or status. The category separates bad input (Validation),
 * absent records (NotFound) and requests that the current state forbids (Conflict). The code
 * string, such as ItemBom.NotDraft, is the stable value to match on, not the message.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ItemBoms;

/// <summary>
/// Error codes of BOM authoring and resolution, returned through ErrorOr rather than thrown.
/// </summary>
internal static class ItemBomErrors
{
    public static readonly Error NoComponents = Error.Validation(
        "ItemBom.NoComponents",
        "At least one component is required.");

    /// <summary>
    /// AddVersionAsync activates an Active version at the current time, so a window is accepted
    /// only on a Draft.
    /// </summary>
    public static readonly Error ActiveWithWindow = Error.Validation(
        "ItemBom.ActiveWithWindow",
        "An Active version can't be given an effective or expiration date; add it as a Draft and activate it instead.");

    public static Error ItemMasterNotFound(int itemMasterId) =>
        Error.NotFound("ItemBom.ItemMasterNotFound", $"ItemMaster {itemMasterId} not found.");

    public static Error BomNotFound(int itemMasterId) =>
        Error.NotFound("ItemBom.BomNotFound", $"ItemMaster {itemMasterId} has no BOM.");

    public static Error VersionNotFound(Guid versionId) =>
        Error.NotFound("ItemBom.VersionNotFound", $"BOM version {versionId} not found.");

    public static Error ActiveVersionNotFound(int itemMasterId) =>
        Error.NotFound("ItemBom.ActiveVersionNotFound", $"ItemMaster {itemMasterId} has no active BOM version.");

    public static Error ComponentNotFound(int itemMasterId) =>
        Error.NotFound("ItemBom.ComponentNotFound", $"Component ItemMaster {itemMasterId} not found.");

    public static Error SelfReference(int itemMasterId) =>
        Error.Validation("ItemBom.SelfReference", $"ItemMaster {itemMasterId} can't be a component of its own BOM.");

    public static Error InvalidQuantity(int itemMasterId) =>
        Error.Validation("ItemBom.InvalidQuantity", $"Component ItemMaster {itemMasterId} must have a quantity greater than zero.");

    public static Error InvalidStatus(ItemBomVersionStatus status) =>
        Error.Validation("ItemBom.InvalidStatus", $"A new version can only be Draft or Active, not {status}.");

    public static readonly Error InvalidWindow = Error.Validation(
        "ItemBom.InvalidWindow",
        "The expiration date must be later than the effective date.");

    /// <summary>
    /// This is a Conflict rather than a Validation error: the request is well formed, but the
    /// version's current status forbids the change.
    /// </summary>
    public static Error NotDraft(Guid versionId, ItemBomVersionStatus status) =>
        Error.Conflict("ItemBom.NotDraft", $"BOM version {versionId} is {status}; only a Draft can be changed.");

    public static Error NotActive(Guid versionId, ItemBomVersionStatus status) =>
        Error.Conflict("ItemBom.NotActive", $"BOM version {versionId} is {status}; only an Active version can be retired.");

    /// <summary>
    /// The ids are joined in order with arrows, so a cycle of items 5, 8, 5 reads "5 -&gt; 8 -&gt;
    /// 5".
    /// </summary>
    public static Error PhantomCycle(IReadOnlyList<int> cycle) =>
        Error.Validation("ItemBom.PhantomCycle", $"Phantom components form a cycle: {string.Join(" -> ", cycle)}.");

    public static Error PhantomComponentMissingActiveBom(int itemMasterId) =>
        Error.NotFound("ItemBom.PhantomComponentMissingActiveBom", $"Phantom component ItemMaster {itemMasterId} has no active BOM version.");
}
