/*
 * Two allocation prioritization modes: Manual (0) and Auto (1).
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum AllocationPrioritizationMode
{
    Manual,
    Auto
}
