/*
 * Consolidation line kinds, with the same names and values as PickTicketConsolidationType.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PickTicketConsolidationLineType
{
    Fulfillable,
    Assembly
}
