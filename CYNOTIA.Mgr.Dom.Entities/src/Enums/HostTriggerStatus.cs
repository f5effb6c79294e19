/*
 * Trigger delivery states; Disabled is 0, so unset triggers read as Disabled.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum HostTriggerStatus
{
    Disabled,
    SendToURL,
    SendToQueue
}
