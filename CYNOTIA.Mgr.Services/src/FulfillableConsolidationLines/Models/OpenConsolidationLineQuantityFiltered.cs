/*
 * Holds one item's open quantity inside the breakdown result.
 */
namespace CYNOTIA.Mgr.Services.FulfillableConsolidationLines.Models;

public class OpenConsolidationLineQuantityFiltered
{
    public int Quantity { get; set; }
}
