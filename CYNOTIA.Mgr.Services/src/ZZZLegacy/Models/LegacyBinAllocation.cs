/*
 * Groups the boxes one packing strategy produced with the items it could not place. It derives
 * totals for count, volume, utilization and weight across all boxes so results can be compared.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete("Legacy packing model for EB-AFIT algorithm.")]
public class LegacyBinAllocation
{
    public BinPackingStrategy Strategy { get; set; }

    public List<LegacyAllocatedBin> Bins { get; set; } = new();

    public List<int> ShippingBoxIds { get; set; } = new();

    public List<LegacyPackingItem> UnallocatedItems { get; set; } = new();

    public bool IsComplete { get; set; }

    // Computed metrics
    public int TotalBoxCount => Bins.Count;
    /// <summary>
    /// Counts distinct BoxConfigId values; for example, three bins using configs 4, 4 and 7 give 2.
    /// </summary>
    public int DistinctBoxTypes => Bins.Select(b => b.BoxConfigId).Distinct().Count();

    public decimal TotalBoxVolume => Bins.Sum(b => b.BoxVolume);
    public decimal TotalPackedVolume => Bins.Sum(b => b.PackedVolume);
    /// <summary>
    /// Wasted volume is box volume minus packed volume; for example, two 1000-unit boxes holding
    /// 1500 waste 500.
    /// </summary>
    public decimal TotalWastedVolume => TotalBoxVolume - TotalPackedVolume;
    /// <summary>
    /// This is a 0–100 percentage, and it falls back to 0 when there are no bins or every bin has
    /// zero volume.
    /// </summary>
    public decimal OverallUtilization => TotalBoxVolume > 0 
        ? (TotalPackedVolume / TotalBoxVolume) * 100m 
        : 0m;

    public decimal TotalWeight => Bins.Sum(b => b.TotalWeight);

    public decimal CostScore { get; set; }
    public decimal ComparisonScore { get; set; }
}
