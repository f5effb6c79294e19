/*
 * Consolidation kinds: Fulfillable 0 and Assembly 1, matching the line type.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PickTicketConsolidationType
{
    Fulfillable,
    Assembly
}
