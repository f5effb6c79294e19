/*
 * Receipt line states: Pending 0, Received 1, Putaway 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PoDetailReceiptStatus
{
    Pending,
    Received,
    Putaway
}
