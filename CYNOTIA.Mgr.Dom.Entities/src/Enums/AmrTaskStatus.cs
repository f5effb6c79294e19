/*
 * Status values for an Amr task: Available, Assigned, InProcess and Hold.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum AmrTaskStatus
{
    Available,
    Assigned,
    InProcess,
    Hold
}
