/*
 * Lists the states a whole print batch can take; Open is the zero value.
 */
namespace CYNOTIA.Ops.PrintAgent.Old.Domain.Entities.Enums
{
    public enum PrintBatchStatus
    {
        Open,

        Closed,

        ClosedWithFailures,

        Interrupted
    }
}
