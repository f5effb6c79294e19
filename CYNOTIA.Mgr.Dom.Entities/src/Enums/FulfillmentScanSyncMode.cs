/*
 * Scan sync modes; Batched is 0, so it is the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum FulfillmentScanSyncMode
{
    Batched,
    RealTime
}
