/*
 * Carries a single order number and nothing else.
 */
namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class OrderSplit
    {
        public string OrderNumber { get; set; }
    }
}
