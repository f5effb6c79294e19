/*
 * Shapes for listing assembly work: production runs and work orders for an optional cart, each
 * with the kits to build, plus a per-line view of one production run line with its components and
 * consumptions.
 */
using System.Collections.Generic;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.Assembly.Models
{
    public class AssemblyWorkItems
    {
        /// <summary>
        /// Nullable, so a result can carry no cart.
        /// </summary>
        public int? CartId { get; set; }

        /// <summary>
        /// ProductionRuns and WorkOrders share the AssemblyWorkItem shape and both start as empty
        /// lists.
        /// </summary>
        public List<AssemblyWorkItem> ProductionRuns { get; set; } = new();

        public List<AssemblyWorkItem> WorkOrders { get; set; } = new();
    }

    public class AssemblyWorkItem
    {
        public Guid Id { get; set; }
        public string Number { get; set; } = string.Empty;
        public string OrderNumber { get; set; } = string.Empty;
        public List<AssemblyWorkItemKit> Kits { get; set; } = new();
    }

    public class AssemblyWorkItemKit
    {
        public Guid OrderLineId { get; set; }

        /// <summary>
        /// Nullable while OrderLineId is not, so a kit can come from an order line that has no
        /// production run line.
        /// </summary>
        public Guid? ProductionRunLineId { get; set; }

        public int LineNumber { get; set; }

        public int ItemMasterId { get; set; }

        public string ItemNumber { get; set; } = string.Empty;

        public string ItemDescription { get; set; } = string.Empty;

        public string? ItemImageUrl { get; set; }

        public int Quantity { get; set; }

        public int ProducedQuantity { get; set; }

        public List<FlatItemAlias> ItemAliases { get; set; } = new();
    }

    public class ProductionLineInventory
    {
        public Guid ProductionRunLineId { get; set; }
        public int ItemMasterId { get; set; }
        public string ItemNumber { get; set; } = string.Empty;
        public string ItemDescription { get; set; } = string.Empty;
        public string? ItemImageUrl { get; set; }
        public int Quantity { get; set; }
        public int ProducedQuantity { get; set; }
        public bool RequireSerialNumber { get; set; }
        public bool RequireLotNumber { get; set; }
        /// <summary>
        /// Components and Consumptions default to empty lists, so a line with neither has empty
        /// lists rather than null.
        /// </summary>
        public List<AssemblyComponentSupply> Components { get; set; } = new();
        public List<AssemblyConsumptionRecord> Consumptions { get; set; } = new();
    }
}
