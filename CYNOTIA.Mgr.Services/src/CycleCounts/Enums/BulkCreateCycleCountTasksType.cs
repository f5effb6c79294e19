/*
 * Selects how bulk cycle-count task creation chooses candidates: by item, location, or inventory.
 */
namespace CYNOTIA.Mgr.Services.CycleCounts.Enums;

public enum BulkCreateCycleCountTasksType
{
    Item = 0,
    Location = 1,
    Inventory = 2,
}
