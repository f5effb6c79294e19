/*
 * Auto-pack trigger choices: None, PickingComplete or PackingStarted, numbered 0 to 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum AutoPackTriggerType
{
    None,
    PickingComplete,
    PackingStarted
}
