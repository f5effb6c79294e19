/*
 * Records a decimal weight for an order and cart at a given time, with the user and device.
 */
using System;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class WeightCalculated
    {
        public string OrderNumber { get; set; }
        public DateTime TimeCalculated { get; set; }
        public decimal Weight { get; set; }
        public string Cart { get; set; }
        public string User { get; set; }
        public string Device { get; set; }
    }
}
