/*
 * Pairs an order reference number with a lock flag, which defaults to false.
 */
namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class OrderLock
    {
        public string ReferenceNumber { get; set; }
        public bool LockStatus { get; set; }
    }
}
