namespace CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;

/// <summary>
/// Effective receive flags for the current request, layering the per-request configuration overrides
/// supplied on the request over the global application settings.
/// </summary>
public class AddReceivedPoConfig
{
    /// <summary>
    /// True when the received quantity is allowed to exceed the expected quantity.
    /// </summary>
    public bool AllowOverReceiving { get; set; }

    /// <summary>
    /// True when a duplicate host external ID must be rejected. When false, a duplicate is reported
    /// as a warning and the host external ID is cleared.
    /// </summary>
    public bool RejectDuplicateExternalId { get; set; }
}
