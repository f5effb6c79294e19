/*
 * Holds a lot number, serial number and quantity for part of a picked line, as stored in
 * PickComplete.Details.
 */
namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class PickCompleteDetail
    {
        public string LotNumber { get; set; }
        public string SerialNumber { get; set; }
        public int DetailQuantity { get; set; }
        public string HostId { get; set; }
        public string ClientCode { get; set; }
    }
}
