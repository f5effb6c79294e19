namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;

/// <summary>
/// Completion payload for "Fulfillment" picking mode. It is an aggregation of all the pick completes for a given order.
/// </summary>
public class FulfillmentComplete
{
    /// <summary>
    /// PickCompletes starts empty, so an order with no picks sends an empty list, not null.
    /// </summary>
    public FulfillmentComplete()
    {
        PickCompletes = [];
    }

    public string OrderNumber { get; set; }
    public string BatchName { get; set; }
    public List<FulfillmentPickComplete> PickCompletes { get; set; }
}
