/*
 * Describes a box on an order at a shipping location, numbered by BoxNumber, with its label,
 * device, user and client code.
 */
namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class PackingBoxAdded
    {
        public string OrderNumber { get; set; }
        public string ShippingLocation { get; set; }
        public int BoxNumber { get; set; }
        public string Label { get; set; }
        public string Device { get; set; }
        public string User { get; set; }
        public string ClientCode { get; set; }
    }
}
