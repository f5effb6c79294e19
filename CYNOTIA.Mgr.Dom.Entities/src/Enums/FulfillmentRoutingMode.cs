namespace CYNOTIA.Mgr.Dom.Entities.Enums;

/// <summary>
/// SingleFacility is zero, so an unset mode routes everything through one facility.
/// </summary>
public enum FulfillmentRoutingMode
{
    SingleFacility,
    //DEFINE A HUB AND ROUTE SHIP TO THAT SINGLE HUB WAREHOUSE - WE KEEP THE PICKERS IN A WAREHOUSE 
    //        IN A SINGLE ROUTING THAT COMES IN - SO THEY NEED TO BE ABLE TO PICK FROM AND PACK TO A TOTE THAT WILL SHIP TO A DIFFERENT WAREHOUSE
    //        PARTIAL SHIPPING ABILITY - THINK OF HUB AND SPOKE
    HubAndSpoke,
    //OPERATORS NEED TO BE ABLE TO PICK FROM A TOTE AND SEND IT TO A WAREHOUSE LOCATION VS. A TOTE
    DistributedShip
}
