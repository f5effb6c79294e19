/*
 * Enum of general search result kinds, implicitly valued zero to five.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search.Enums;

public enum GeneralSearchType
{
    Item,
    Location,
    Cart,
    Order,
    MultipleAliases,
    MultipleItems
}
