/*
 * Automation device that may point to one current task, by id and by navigation.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Amr : AutomationDevice
{
    public int? CurrentTaskId { get; set; }
    public AmrTask? CurrentTask { get; set; }
}
