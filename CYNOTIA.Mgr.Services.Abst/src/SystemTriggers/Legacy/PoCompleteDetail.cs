/*
 * Holds one line of a completed Po: line number, ItemMasterId as an int, expected quantity with
 * its UOM, and a PoDetailStatus; no property links it to PoComplete.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class PoCompleteDetail
    {
        public int LineNumber { get; set; }
        public int ItemMasterId { get; set; }
        public int ExpectedQuantity { get; set; }
        public string HostId { get; set; }
        public CYNOTIA.Mgr.Dom.Entities.Enums.UOM UOM { get; set; }
        public PoDetailStatus Status { get; set; }
    }
}
