/*
 * Holds one shipping carrier account with enabled, default and test flags, an optional integration
 * connection, and the list of service mappings naming the carrier services offered through it.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ShippingCarrierAccount : UniqueKeyedBaseEntity
{
    public string Name { get; set; }
    public ShippingCarrierType Carrier { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsDefault { get; set; }
    public bool IsTest { get; set; }
    public Guid? IntegrationAppConnectionId { get; set; }
    public IntegrationAppConnection? IntegrationAppConnection { get; set; }
    public List<ShippingCarrierServiceMapping> ServiceMappings { get; set; }

    public ShippingCarrierAccount()
    {
        Name = string.Empty;
        ServiceMappings = [];
    }
}
