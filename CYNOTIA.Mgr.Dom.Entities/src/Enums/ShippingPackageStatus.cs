namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ShippingPackageStatus
{
    /// <summary>
    /// The trailing comments name the status each value maps to.
    /// </summary>
    Open,   // becomes InProcess
    Closed, // becomes Complete
}
