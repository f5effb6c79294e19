/*
 * Obsolete verify states; Unverified, at 0, is the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete]
public enum OrderDetailVerifyStatus
{
    Unverified,
    Incorrect,
    Verified
}
