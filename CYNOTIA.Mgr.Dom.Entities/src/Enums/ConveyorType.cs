/*
 * Seven conveyor kinds, numbered implicitly from Belt at 0 to Gravity at 6.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ConveyorType
{
    Belt,
    Roller,
    Chain,
    Screw,
    Pneumatic,
    Magnetic,
    Gravity,
}
