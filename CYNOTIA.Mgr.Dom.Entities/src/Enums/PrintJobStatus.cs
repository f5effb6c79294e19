/*
 * Print job states from Paused at 0 to Completed at 6; Error is 99.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PrintJobStatus
{
    Paused,
    Ready,
    SentToAgent,
    ReceivedByAgent,
    SentToPrinter,
    Printed,
    Completed,
    Error = 99
}
