/*
 * Stock of one item at a station location, optionally narrowed to one lot, with its quantity.
 */
namespace CYNOTIA.Mgr.Services.Assembly.Models
{
    public class AssemblyStationStockSource
    {
        public int LocationId { get; set; }
        public string LocationName { get; set; } = string.Empty;
        public int? LotId { get; set; }
        public string? LotNumber { get; set; }
        public int Quantity { get; set; }
    }
}
