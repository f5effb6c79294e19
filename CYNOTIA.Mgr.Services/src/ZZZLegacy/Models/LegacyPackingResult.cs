namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

/// <summary>
/// Represents a packed item with its position coordinates in the box.
/// </summary>
[Obsolete("Legacy packing model for EB-AFIT algorithm.")]
public class LegacyPackedItem
{
    /// <summary>
    /// Gets or sets the original order detail ID.
    /// </summary>
   public Int32 OrderDetailId { get; set; }

    /// <summary>
    /// Gets or sets the item master ID.
    /// </summary>
   public Int32 ItemMasterId { get; set; }

    /// <summary>
    /// Gets or sets the item number for display.
    /// </summary>
   public String ItemNumber { get; set; } = String.Empty;

    /// <summary>
    /// Gets or sets the quantity of this item packed.
    /// </summary>
   public Int32 Quantity { get; set; }

    /// <summary>
    /// Gets or sets the X coordinate position in the box (length axis).
    /// </summary>
   public Decimal PositionX { get; set; }

    /// <summary>
    /// Gets or sets the Y coordinate position in the box (width axis).
    /// </summary>
   public Decimal PositionY { get; set; }

    /// <summary>
    /// Gets or sets the Z coordinate position in the box (height axis).
    /// </summary>
   public Decimal PositionZ { get; set; }

    /// <summary>
    /// Gets or sets the packed length dimension after rotation.
    /// </summary>
   public Decimal PackedLength { get; set; }

    /// <summary>
    /// Gets or sets the packed width dimension after rotation.
    /// </summary>
   public Decimal PackedWidth { get; set; }

    /// <summary>
    /// Gets or sets the packed height dimension after rotation.
    /// </summary>
   public Decimal PackedHeight { get; set; }

    /// <summary>
    /// Gets or sets the weight of this item.
    /// </summary>
   public Decimal Weight { get; set; }

    /// <summary>
    /// Gets the total volume of this packed item.
    /// </summary>
   public Decimal Volume => PackedLength * PackedWidth * PackedHeight * Quantity;
}

/// <summary>
/// Represents the result of packing items into a single shipping box.
/// </summary>
[Obsolete("Legacy packing model for EB-AFIT algorithm.")]
public class LegacyPackingBoxResult
{
    /// <summary>
    /// Gets or sets the shipping box configuration ID.
    /// </summary>
   public Int32 BoxConfigId { get; set; }

    /// <summary>
    /// Gets or sets the box code name.
    /// </summary>
   public String BoxCode { get; set; } = String.Empty;

    /// <summary>
    /// Gets or sets the box name/description.
    /// </summary>
   public String BoxName { get; set; } = String.Empty;

    /// <summary>
    /// Gets or sets the box outer length dimension.
    /// </summary>
   public Decimal Length { get; set; }

    /// <summary>
    /// Gets or sets the box outer width dimension.
    /// </summary>
   public Decimal Width { get; set; }

    /// <summary>
    /// Gets or sets the box outer height dimension.
    /// </summary>
   public Decimal Height { get; set; }

    /// <summary>
    /// Gets or sets the weight of the empty box.
    /// </summary>
   public Decimal BoxWeight { get; set; }

    /// <summary>
    /// Gets the total weight of the box (box weight + items weight).
    /// </summary>
   public Decimal TotalWeight => BoxWeight + ItemsWeight;

    /// <summary>
    /// Gets the calculated volume of the box.
    /// </summary>
   public Decimal BoxVolume => Length * Width * Height;

    /// <summary>
    /// Gets or sets the packed items' total volume.
    /// </summary>
   public Decimal PackedVolume { get; set; }

    /// <summary>
    /// Gets the volume utilization percentage (0-100).
    /// </summary>
   public Decimal VolumeUtilization => BoxVolume > 0 ? (PackedVolume / BoxVolume) * 100 : 0;

    /// <summary>
    /// Gets or sets the list of items packed into this box with their positions.
    /// </summary>
   public List<LegacyPackedItem> PackedItems { get; set; } = new();
   
    /// <summary>
    /// Gets or sets the total weight of items packed into this box.
    /// </summary>
   public decimal ItemsWeight { get; set; }
}

/// <summary>
/// Represents the overall result of the EB-AFIT packing algorithm.
/// </summary>
[Obsolete("Legacy packing model for EB-AFIT algorithm.")]
public class LegacyPackingResult
{
    /// <summary>
    /// Gets or sets whether all items were successfully packed.
    /// </summary>
   public Boolean IsComplete { get; set; }

    /// <summary>
    /// Gets the total number of boxes used.
    /// </summary>
   public Int32 TotalBoxes => PackedBoxes.Count;

    /// <summary>
    /// Gets the total weight of all packed boxes.
    /// </summary>
   public Decimal TotalWeight => PackedBoxes.Sum(b => b.TotalWeight);

    /// <summary>
    /// Gets the average volume utilization across all boxes.
    /// </summary>
   public Decimal AverageVolumeUtilization => PackedBoxes.Count > 0 
        ? PackedBoxes.Average(b => b.VolumeUtilization) 
        : 0;

    /// <summary>
    /// Gets or sets the list of packed boxes with their contents.
    /// </summary>
   public List<LegacyPackingBoxResult> PackedBoxes { get; set; } = new();

    /// <summary>
    /// Gets or sets the list of items that could not be packed.
    /// </summary>
   public List<LegacyPackingItem> UnpackedItems { get; set; } = new();

    /// <summary>
    /// Gets or sets the created shipping box IDs.
    /// </summary>
   public List<Int32> CreatedShippingBoxIds { get; set; } = new();
}
