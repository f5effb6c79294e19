/*
 * Auto-print triggers: BoxAdd 0 and BoxClose 1, the same as PackingAutoPrint.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PackingAutoPrintTrigger
{
    BoxAdd,
    BoxClose
}
