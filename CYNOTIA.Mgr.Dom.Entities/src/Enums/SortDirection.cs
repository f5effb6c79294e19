/*
 * Sort order; Ascending is 0 and the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum SortDirection
{
    Ascending,
    Descending
}
