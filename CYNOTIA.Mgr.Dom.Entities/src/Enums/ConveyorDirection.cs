namespace CYNOTIA.Mgr.Dom.Entities.Enums;

/// <summary>
/// Forward is zero, so an unset direction reads as Forward.
/// </summary>
public enum ConveyorDirection
{
    Forward,
    Reverse,

    //mainly for pneumatic and rail...etc
    Stopped,
    Bidirectional
}
