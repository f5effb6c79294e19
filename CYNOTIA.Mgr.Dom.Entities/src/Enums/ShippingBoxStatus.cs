/*
 * Box states; InProcess, not Available, is 0 and the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ShippingBoxStatus
{
    InProcess,
    Available,
    Complete
}
