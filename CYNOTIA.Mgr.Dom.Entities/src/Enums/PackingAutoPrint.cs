/*
 * Obsolete twin of PackingAutoPrintTrigger, with identical names and values.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete]
public enum PackingAutoPrint
{
    BoxAdd,
    BoxClose
}
