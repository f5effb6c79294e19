/*
 * Obsolete enum of six bin-packing goals, valued zero to five in declaration order.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete("Legacy packing enum for EB-AFIT algorithm.")]
public enum BinPackingStrategy
{
    MinimizeBoxCount,
    MinimizeWastedVolume,
    MinimizeCost,
    MaximizeUtilization,
    PreferSmallBoxes,
    PreferLargeBoxes
}
