/*
 * Allocation process kinds with fixed stored values; Passthrough sits apart at 99.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum AllocationProcessType
{
    InventoryAuto = 0,
    InventoryManual = 1,
    Home = 2,
    Passthrough = 99
}
