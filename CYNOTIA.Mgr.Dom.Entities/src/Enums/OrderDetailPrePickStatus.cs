/*
 * Obsolete pre-pick states; NotNeeded is 0 and the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete]
public enum OrderDetailPrePickStatus
{
    NotNeeded,
    Required,
    InProcess,
    Complete
}
