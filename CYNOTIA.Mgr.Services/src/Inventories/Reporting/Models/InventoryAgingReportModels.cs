/*
 * Enumerates the aging report's grain, either summary or location details, and the kind of date it
 * can be based on.
 */
namespace CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

public enum InventoryAgingGrain
{
    Summary,
    LocationDetails,
}

public enum InventoryAgingDateType
{
    InventoryUpdated,
    InventoryCreated,
    ItemPicked,
    ItemCreated,
}
