/*
 * One bundle component, identifying its item by string with a quantity.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyBundleItem
{
    public string Item { get; set; }

    public int Quantity { get; set; }
}
