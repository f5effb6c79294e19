/*
 * Abstract base for item creation that adds an item number, fulfillment type and phantom flag to
 * the fields inherited from AddOrUpdateItemBase.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Items.Core.Models;

namespace CYNOTIA.Mgr.Services.Items.Create.Models;

public abstract class CreateItemBase : AddOrUpdateItemBase
{
    /// <summary>
    /// ItemNumber starts empty rather than null.
    /// </summary>
    public CreateItemBase() => ItemNumber = string.Empty;

    public string ItemNumber { get; set; }
    public FulfillmentType FulfillmentType { get; set; }
    public bool IsPhantom { get; set; }
}
