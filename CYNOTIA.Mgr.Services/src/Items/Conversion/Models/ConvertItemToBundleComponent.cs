/*
 * One requested component: an item number and a decimal quantity, which may be fractional.
 */
namespace CYNOTIA.Mgr.Services.Items.Conversion.Models;


public sealed record ConvertItemToBundleComponent
{
    public string ItemNumber { get; init; } = string.Empty;

    public decimal Quantity { get; init; }
}
