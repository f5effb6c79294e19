/*
 * Describes a finished box with the same fields as PackingBoxAdded, plus weight, cube, box code,
 * optional BoxInfo and an optional list of PackingBoxItem entries.
 */
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class PackingBoxComplete
    {
        public string OrderNumber { get; set; }
        public string ShippingLocation { get; set; }
        public int BoxNumber { get; set; }
        public string Label { get; set; }
        public string Device { get; set; }
        public string User { get; set; }
        /// <summary>
        /// Weight and BoxWeight are separate decimals, and both default to 0 when not set.
        /// </summary>
        public decimal Weight { get; set; }
        public decimal Cube { get; set; }
        public string HostId { get; set; }
        public string ClientCode { get; set; }
        public string BoxCode { get; set; }
        public BoxInfo? BoxInfo { get; set; }
        public decimal BoxWeight { get; set; }
        public List<PackingBoxItem>? Items { get; set; }
    }
}
