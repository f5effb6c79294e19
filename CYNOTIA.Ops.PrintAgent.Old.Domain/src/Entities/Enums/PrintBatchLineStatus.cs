/*
 * Lists the states a single print batch line can be in.
 */
namespace CYNOTIA.Ops.PrintAgent.Old.Domain.Entities.Enums
{
    public enum PrintBatchLineStatus
    {
        Claimed,

        Spooled,

        Confirmed,

        Failed,

        Uncertain,

        Superseded
    }
}
