namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;

/// <summary>
/// A line of a fulfillment that was left unpacked, in the FulfillmentPackComplete trigger payload.
/// No caller fills it yet.
/// </summary>
public class FulfillmentNotPackedItem
{
}
