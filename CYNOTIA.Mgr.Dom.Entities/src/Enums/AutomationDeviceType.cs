/*
 * Automation device kinds: Conveyor 0, Scale 1, Sorter 2, Amr 4; 3 is unassigned.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum AutomationDeviceType
{
    Conveyor = 0,
    Scale,
    Sorter,
    Amr = 4
}
