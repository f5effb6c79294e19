namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PrintMessageStatus
{
    /// <summary>
    /// Pending is zero, so a new message waits to be sent.
    /// </summary>
    Pending, //has not been sent to a printer device yet
    InProgress, //has been attempted to send to the printer appointed agent
    Printed, //confirmation received that printer appointed agent successfully sent print bytes to printer device
    Error, //unknown issue - general generic "something bad happend"
    Hold //locks the message from being sent - external trigger will unlock the record for printing
}
