/*
 * Describes one box filled by a packing run: the box's size and weight, the items placed in it,
 * and derived volume, weight and fill percentage.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete("Legacy packing model for EB-AFIT algorithm.")]
public class LegacyAllocatedBin
{
    public int BinNumber { get; set; }

    public int BoxConfigId { get; set; }
    public string BoxCode { get; set; } = string.Empty;
    public string BoxName { get; set; } = string.Empty;

    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public decimal BoxWeight { get; set; }
    public int Sequence { get; set; }

    public List<LegacyPackedItem> Items { get; set; } = new();

    public decimal BoxVolume => Length * Width * Height;

    /// <summary>
    /// PackedVolume and ItemsWeight are stored values, not summed from Items.
    /// </summary>
    public decimal PackedVolume { get; set; }

    public decimal ItemsWeight { get; set; }
    public decimal TotalWeight => BoxWeight + ItemsWeight;

    /// <summary>
    /// Percentage of box volume that is packed; for example, 600 packed in a 10x10x10 box gives 60.
    /// A zero-volume box yields 0 instead of dividing by zero.
    /// </summary>
    public decimal Utilization => BoxVolume > 0 
        ? (PackedVolume / BoxVolume) * 100m 
        : 0m;
}
