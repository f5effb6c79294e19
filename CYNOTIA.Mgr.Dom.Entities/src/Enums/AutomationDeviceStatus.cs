/*
 * Operating states an automation device can hold, from Offline (0) to Shutdown (7).
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum AutomationDeviceStatus
{
    Offline,
    Initializing,
    Idle,
    Running,
    Paused,
    Error,
    Maintenance,
    Shutdown
}
