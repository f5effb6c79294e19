/*
 * Item origin sources, numbered from Web at 0 to BundleTransition at 6.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ItemCreatedSource
{
    Web,
    Import,
    ItemApi,
    OrderApi,
    PoApi,
    BlindPoApp,
    BundleTransition
}
