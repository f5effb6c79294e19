/*
 * Fulfillment kinds: Item 0, Bundle 1, Kit 2, KitConfigurable 3.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum FulfillmentType
{
    Item,
    Bundle,
    Kit,
    KitConfigurable
}
