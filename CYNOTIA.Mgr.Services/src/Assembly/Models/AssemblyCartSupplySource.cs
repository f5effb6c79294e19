namespace CYNOTIA.Mgr.Services.Assembly.Models
{
    /// <summary>
    /// What is left of one component on one cart supply line (an assembly consolidation line still
    /// on a cart). Lot and serial are null when the picked stock has none.
    /// </summary>
    public class AssemblyCartSupplySource
    {
        public Guid AssemblyConsolidationLineId { get; set; }
        public int? CartId { get; set; }
        public string? CartLabel { get; set; }
        public int? LotId { get; set; }
        public string? LotNumber { get; set; }
        public int? SerialId { get; set; }
        public string? SerialNumber { get; set; }
        public int Quantity { get; set; }
    }
}
