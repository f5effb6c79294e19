/*
 * Settings for a packing run. By default it allows 100 boxes, requires 50 percent utilization,
 * allows mixed items and compares across strategies. MaxWeightPerBox defaults to 0 and
 * PreferFewerBoxTypes defaults to false.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete("Legacy packing model for EB-AFIT algorithm.")]
public class LegacyBinPackingOptions
{
    public BinPackingStrategy Strategy { get; set; }

    public int MaxBoxes { get; set; } = 100;

    public decimal MaxWeightPerBox { get; set; }

    public decimal MinVolumeUtilization { get; set; } = 50m;

    public bool AllowMixedItems { get; set; } = true;

    public bool OptimizeAcrossStrategies { get; set; } = true;

    public bool PreferFewerBoxTypes { get; set; }
}
