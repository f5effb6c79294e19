/*
 * JSON is the only member and the default, value 0.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum HostTriggerDataFormat  
{
    JSON
}
