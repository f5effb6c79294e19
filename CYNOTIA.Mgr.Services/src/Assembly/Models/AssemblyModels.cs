/*
 * Data shapes for assembly: one kit component with its required and consumed quantities and the
 * cart and station stock that can supply it, and one record per consumption taken against a
 * production line.
 */
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Assembly.Models
{
    /// <summary>
    /// Represents a kit component and the stock available to build it,
    /// from work carts (CartSources) and station locations (StationSources).
    /// </summary>
    public class AssemblyComponentSupply
    {
        public int ItemMasterId { get; set; }

        public string ItemNumber { get; set; } = string.Empty;

        public string ItemDescription { get; set; } = string.Empty;

        public string? ItemImageUrl { get; set; }

        public int RequiredQuantity { get; set; }

        public int QuantityPerKit { get; set; }

        public int ConsumedQuantity { get; set; }

        public int UnallocatedConsumedQuantity { get; set; }

        public bool RequireSerialNumber { get; set; }

        public bool RequireLotNumber { get; set; }  

        /// <summary>
        /// CartSources, StationSources and ItemAliases start as empty lists rather than null, so
        /// callers can iterate them without null checks.
        /// </summary>
        public List<AssemblyCartSupplySource> CartSources { get; set; } = new();

        public List<AssemblyStationStockSource> StationSources { get; set; } = new();

        public List<FlatItemAlias> ItemAliases { get; set; } = new();
    }

    public class AssemblyConsumptionRecord
    {
        /// <summary>
        /// Keyed by a Guid, unlike the int item, lot, serial and location IDs beside it.
        /// </summary>
        public Guid ConsumptionId { get; set; }
        public int ItemMasterId { get; set; }
        public string ItemNumber { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public int UnallocatedQuantity { get; set; }
        /// <summary>
        /// Lot and serial IDs are nullable and carry their numbers alongside, so a record can exist
        /// with neither a lot nor a serial.
        /// </summary>
        public int? LotId { get; set; }
        public string? LotNumber { get; set; }
        public int? SerialId { get; set; }
        public string? SerialNumber { get; set; }
        public int? SourceLocationId { get; set; }
        public string? SourceLocationName { get; set; }
        /// <summary>
        /// Nullable, so a consumption need not be tied to a consolidation line.
        /// </summary>
        public Guid? AssemblyConsolidationLineId { get; set; }
        public bool IsDeletable { get; set; }
    }
}
