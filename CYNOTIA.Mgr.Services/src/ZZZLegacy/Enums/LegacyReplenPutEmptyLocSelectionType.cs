/*
 * Enum of lower-case selection types valued zero to two, so ToString and parsing by name use
 * lower-case text.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Enums;

public enum LegacyReplenPutEmptyLocSelectionType
{
    home,
    zone,
    proximity
}
