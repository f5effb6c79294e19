/*
 * Integration states: Available 0, InProcess 1, Done 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum IntegrationStatusState
{
    Available,
    InProcess,
    Done
}
