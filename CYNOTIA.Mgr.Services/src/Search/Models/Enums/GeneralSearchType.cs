/*
 * Result kinds that a home dashboard general search reports.
 */
namespace CYNOTIA.Mgr.Services.Search.Models.Enums;

public enum GeneralSearchType
{
    Item = 0,
    Location = 1,
    Cart = 2,
    Order = 3,
    MultipleAliases = 4,
    MultipleItems = 5,
}
