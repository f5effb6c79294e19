namespace CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;

/// <summary>
/// Service-side destination for the received goods. Exactly one of <see cref="LocationName"/> or
/// <see cref="CartLabel"/> is populated.
/// </summary>
public class AddReceivedPoDestination
{
    /// <summary>
    /// External warehouse name to receive into (becomes the receipt's hold location).
    /// </summary>
    public string? LocationName { get; set; }

    /// <summary>
    /// Destination cart label. The cart is provisioned if it doesn't already exist.
    /// </summary>
    public string? CartLabel { get; set; }
}
